/*
 * Concrete event carrying a Guid kind and an object array payload, serializable and known to
 * IEvent's data contract.
 */
using System;
using IxbeDor.Insight.DataDefs.Process.Interfaces;

namespace IxbeDor.Insight.DataDefs.Process
{
    [Serializable]
    public class Event : IEvent
    {
        private Guid _type = Guid.Empty;
        private Object[] _data = new Object[0];

        public Event() {}

        public override Guid Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public override object[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public Event(Guid type, object[] data)
        {
            _type = type;
            _data = data;
        }

        /// <summary>
        /// Unlike the other constructors, this one leaves Data null rather than an empty array, so
        /// readers of Data can get null.
        /// </summary>
        public Event(Guid type)
        {
            _type = type;
            _data = null;
        }
    }
}
