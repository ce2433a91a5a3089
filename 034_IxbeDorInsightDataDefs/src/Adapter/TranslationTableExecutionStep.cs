using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Step that runs the translation tables (dimension tables) that are loaded.
    /// </summary>
    [DataContract]
    [Serializable]
    public class TranslationTableExecutionStep : ExecutionStep
    {
        private List<ExecutionStepItem> _items = new List<ExecutionStepItem>();

        [DataMember, XmlArray]
        public List<ExecutionStepItem> TranslationTables
        {
            get { return _items; }
            set { _items = value ?? new List<ExecutionStepItem>(); }
        }
    }
}
