/*
 * Test-step records for generated code. GeneratedClassCreatedExecutionArgs holds generated class
 * source and shows it in a pre block, followed by the base's visual text.
 * EventMappingGeneratedArgs adds the real and ideal event names under the fixed step
 * "RecordMappingGenerated" and puts "real TransformTo ideal" in front of that HTML. Both types
 * inherit an Equals that always returns false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using IxbeDor.Insight.ApplicationResources;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    public class GeneratedClassCreatedExecutionArgs : TestExecutionArgs
    {
        private string _generatedClass;

        public string GeneratedClass
        {
            get
            {
                return _generatedClass;
            }
            set
            {
                _generatedClass = value;
            }
        }
        
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public GeneratedClassCreatedExecutionArgs()
        {
            
        }

        public GeneratedClassCreatedExecutionArgs(string step, Exception ex,long time, string generatedClass)
            : base(step,ex,time)
        {
            _generatedClass = generatedClass;
        }

        public override string ToHTMLRepresentation()
        {
            var result = new StringBuilder();
            result.Append("<pre>");
            // The source passes through ConvertToHTML before it is placed inside the pre block;
            // the base's visual representation, not its HTML form, comes after it.
            result.AppendLine(ConvertToHTML(_generatedClass));
            result.Append("</pre>");
            result.Append(base.ToVisualRepresentation());
            return result.ToString();
        }

		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public override bool Equals(object obj)
        {
            // Always false, even for the same instance, and the derived mapping args inherit this
            // behavior.
            return false;
        }

		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
    }

    public class EventMappingGeneratedArgs : GeneratedClassCreatedExecutionArgs
    {
        private string _realEventName;
        private string _idealEventName;

        public EventMappingGeneratedArgs()
        {
        }

        public string RealEventName
        {
            get
            {
                return _realEventName;
            }
            set
            {
                _realEventName = value;
            }
        }

        public string IdealEventName
        {
            get
            {
                return _idealEventName;
            }
            set
            {
                _idealEventName = value;
            }
        }

        public EventMappingGeneratedArgs(string realEventName, string idealEventName, string generatedClass, long time)
            : base("RecordMappingGenerated", null, time, generatedClass)
        {
            _realEventName = realEventName;
            _idealEventName = idealEventName;
        }

        /// <summary>
        /// The failure constructor passes an empty generated class, so the HTML shows an empty pre
        /// block before the base text.
        /// </summary>
        public EventMappingGeneratedArgs(string realEventName, string idealEventName, Exception e, long time)
            : base("RecordMappingGenerated", e,time, "")
        {
            _realEventName = realEventName;
            _idealEventName = idealEventName;
        }

        public override string ToHTMLRepresentation()
        {
            string result = base.ToHTMLRepresentation();
            // Result shape: "Real TransformTo Ideal <br>" followed by the base HTML. For example,
            // "A TransformTo B <br><pre>...".
            return string.Format("{0} {4} {1} {3}{2}", _realEventName, _idealEventName, result, "<br>", Resource.TransformTo);
        }
    }
}
