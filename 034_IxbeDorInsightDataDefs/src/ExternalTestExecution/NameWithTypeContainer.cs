/*
 * Serializable holder that pairs a name with its ETypeKind type, exposed through plain get/set
 * properties over private fields.
 */
using System;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    [Serializable]
    public class NameWithTypeContainer
    {
        private string _name;
        private IxbeDor.Insight.Common.ETypeKind _type;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public IxbeDor.Insight.Common.ETypeKind Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }

}
