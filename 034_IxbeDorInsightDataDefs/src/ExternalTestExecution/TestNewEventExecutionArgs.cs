/*
 * Records a test step for a new event. It holds the real Event and the DimensionItemCollection
 * passed to PrintEventData when its data is rendered. EventType is left out of XML output.
 * Equality compares the event type and its data recursively, then defers to the base.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml.Serialization;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    public class TestNewEventExecutionArgs : TestExecutionArgs
    {
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public TestNewEventExecutionArgs()
        {
        }

        public TestNewEventExecutionArgs(string step, Exception ex, Event realEvent,long time)
			: base(step, ex,time)
        {
            _realEvent = realEvent;
        }

        public Event RealEvent
        {
            get
            {
                return _realEvent;
            }
            set
            {
                _realEvent = value;
            }
        }

        [XmlIgnore]
        public DimensionItemCollection EventType
        {
            get
            {
                return _eventType;
            }
            set
            {
                _eventType = value;
            }
        }
        private Event _realEvent;
        private DimensionItemCollection _eventType;

        public override string ToHTMLRepresentation()
        {
            var result = new StringBuilder();
            // Writes "RealEvent=type , <br>>Data:<br>" with the resource labels; _realEvent must
            // be non-null.
            result.AppendFormat("{2}={0} , {1}>{3}:{1}",_realEvent.Type,"<br>",Resource.RealEvent, Resource.Data);
            result.Append("<pre>");
            // The event data is printed inside a pre block using the stored EventType collection.
            PrintEventData(_realEvent.Data," |",result,_eventType, false);
            result.Append("</pre>");
            result.Append(base.ToHTMLRepresentation());
            return result.ToString();
        }

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Error")]
		public override  bool Equals(object obj)
        {
            // For another instance of this type, the event types must match, this event's data
            // must be non-null, and the data must be recursively equal before the base comparison
            // decides. Any other object goes straight to base.Equals.
            TestNewEventExecutionArgs args = obj as TestNewEventExecutionArgs;
            if (args != null)
            {
                if (_realEvent.Type != args._realEvent.Type)
                    return false;

                // A null Data on this side makes the result false, even when comparing with
                // itself.
                if (_realEvent.Data == null)
                    return false;

                if (!EqualsRecursive(_realEvent.Data, args._realEvent.Data))
                    return false;
                return base.Equals(obj);
            }
            return base.Equals(obj);
        }

		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
