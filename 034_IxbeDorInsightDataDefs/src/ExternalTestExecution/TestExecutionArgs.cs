/*
 * Records one step of an external test run: its name, its duration in ticks, its nesting level, a
 * progress flag, and the message and stack trace of any exception. These are copied out of the
 * exception as strings. The KnownType list lets data-contract serialization carry the derived
 * argument types through this base type. Instances render as an HTML fragment or as plain text,
 * and equality looks only at the step name and the exception message. Two static helpers serve
 * derived classes: one prints event values as a tree, the other compares the shape of nested
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataDefs.DocumentModels;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    [Serializable]
    [KnownType(typeof(EventMappingGeneratedArgs))]
    [KnownType(typeof(SystemExecutionArgs))]
    [KnownType(typeof(TestTransformExecutionArgs))]
    [KnownType(typeof(ConnectTodatabaseExecutionArgs))]
    [KnownType(typeof(BeginExecuteQuery))]
    [KnownType(typeof(MessageExecutionArgs))]
    [KnownType(typeof(GeneratedClassCreatedExecutionArgs))]
    [KnownType(typeof(TestQueryExecutionArgs))]
    [KnownType(typeof(EventMappingCompilledArgs))]
    [KnownType(typeof(TestNewEventExecutionArgs))]
    public class TestExecutionArgs
    {
        private string _step;
        private long _time;
        private int _level;

        private string _exMessage;
        private string _exStackTrace;

        public TestExecutionArgs()
        {}

        public TestExecutionArgs(string step, Exception ex, long time)
        {
            _step = step;
            _time = time;

            if (ex != null)
            {
                _exMessage = ex.Message;
                // StackTrace is null for an exception that was never thrown, and it is stored as
                // empty because ToHTMLRepresentation escapes it, character by character, whenever
                // a message exists.
                _exStackTrace = ex.StackTrace ?? "";
            }
        }

        /// <summary>
        /// Also marks whether the step is progress of the test run (shown while it runs); the
        /// data readers mark a failed step so only when debugging.
        /// </summary>
        public TestExecutionArgs(string step, Exception ex, long time, bool isProgress)
            : this(step, ex, time)
        {
            IsProgress = isProgress;
        }

        public bool IsProgress { get; set; }

        /// <summary>
        /// Left out of JSON, so it comes back as zero after a JSON round trip.
        /// </summary>
        [JsonIgnore]
        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public string Step
        {
            get { return _step; }
            set { _step = value; }
        }

        public long Time
        {
            get { return _time; }
            set { _time = value; }
        }

        /// <summary>
        /// Include writes the property to JSON even when it is null, overriding serializer settings
        /// that skip default values.
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public string ExMessage
        {
            get { return _exMessage; }
            set { _exMessage = value; }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [DefaultValue(null)]
        public string ExStackTrace
        {
            get { return _exStackTrace; }
            set { _exStackTrace = value; }
        }

        /// <summary>
        /// Escapes one character at a time, so a&lt;b&amp;"c" becomes
        /// a&amp;lt;b&amp;amp;&amp;quot;c&amp;quot;; apostrophes pass through unchanged.
        /// </summary>
        public string ConvertToHTML(string html)
        {
            var stringBuilder = new StringBuilder();
            foreach (char ch in html)
            {
                switch (@ch)
                {
                    case '<': stringBuilder.Append("&lt;"); break;
                    case '>': stringBuilder.Append("&gt;"); break;
                    case '&': stringBuilder.Append("&amp;"); break;
                    case '"': stringBuilder.Append("&quot;"); break;
                    default: stringBuilder.Append(ch); break;
                }
            }
            return stringBuilder.ToString();
        }

        public virtual string ToHTMLRepresentation()
        {
            StringBuilder sb = new StringBuilder();

            // The placeholders are used out of order, giving <br>, step label, colon, step name, a
            // space, <br>, time label, =, time, <br>. _time is read as ticks, so 10,000,000 prints
            // as 00:00:01.
            sb.AppendFormat("{1}{3}:{0} {1}{4}={2}{1}", _step,"<br>",new TimeSpan(_time),Resource.Step,Resource.ExecutionTime);
            if (!string.IsNullOrEmpty(_exMessage))
            {
                // The message and stack trace are escaped here, and the trace sits in a pre block
                // so its line breaks survive.
                sb.AppendFormat("{2}: {0} <br> {3}: <Pre>{1}</pre><br>", ConvertToHTML(_exMessage), ConvertToHTML(_exStackTrace), Resource.Exception, Resource.StackTrace);
            }
            return sb.ToString();
        }

        public virtual string ToVisualRepresentation()
        {
            StringBuilder sb = new StringBuilder();

            
            // Only exception details are written: with no message the result is empty, and step
            // and time never appear.
            if (!string.IsNullOrEmpty(_exMessage))
            {
                sb.AppendLine();
                sb.AppendFormat("{3}: {0} {1} {4}: {1}{2}", _exMessage, Environment.NewLine, _exStackTrace, Resource.Exception, Resource.StackTrace);
            }
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            TestExecutionArgs args = obj as TestExecutionArgs;
            if (args != null)
            {
                // Time, Level, IsProgress and the stack trace play no part. The message is checked
                // only when this instance has one, so an instance without a message equals one
                // with a message and the same step, but not the other way round.
                bool equals = string.Equals(_step, args._step);
                if (!string.IsNullOrEmpty(_exMessage))
                {
                    return equals && _exMessage.Equals(args.ExMessage);
                }
                return equals ;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Writes one line per value, adding the dimension display name at the same index when
        /// there is one. The last line drops the indent's final character and uses "+--". For
        /// example, indent "  |" with data {1, 2} gives "  |--1" and "  +--2". Indent must be
        /// non-empty when data is. Values and display names are HTML-encoded for the HTML report.
        /// </summary>
        protected static void PrintEventData(object[] data, string indent, StringBuilder builder, DimensionItemCollection items, bool truncateText = false)
        {
            if (data == null)
                return;

            // Display names are matched to values by position, and values past the end of the list
            // get none.
            var dm = items != null ? items.ToList() : null;
            for (int i = 0; i < data.Length; i++)
            {
                var item = data[i];
                string dimInfo = "";
                if (dm != null && dm.Count > i)
                {
                    dimInfo = string.Format("       ({0})", WebUtility.HtmlEncode(dm[i].DisplayName));
                }
                string value = item != null ? item.ToString() : string.Empty;
                // A null item prints as empty; a 150-character value becomes its first 100
                // characters plus ..., 103 characters before encoding.
                if (truncateText && value.Length > 100)
                {
                    value = value.Substring(0, 100) + "...";
                }
                // The lines go into the HTML report, so the value is HTML-encoded after truncation.
                value = WebUtility.HtmlEncode(value);
                if (i == data.Length - 1)
                {
                    // The shortened indent is used only on this last pass, because the loop ends
                    // after it.
                    indent = indent.Remove(indent.Length - 1, 1);
                    builder.Append(indent + "+--" + value + dimInfo +
                                   Environment.NewLine);
                    continue;
                }
                builder.Append(indent + "--" + value + dimInfo +
                               Environment.NewLine);
            }
        }

        /// <summary>
        /// Compares only the shape of two nested arrays, not their values: lengths must match, and
        /// at each index both elements or neither must be object[]. Non-array elements are never
        /// compared, so {"a"} and {"b"} match.
        /// </summary>
        protected static bool EqualsRecursive(object[] data, object[] objects)
        {
            if (data.Length != objects.Length) //possible System exception
                return false;
            for (int i = 0; i < data.Length; i++)
            {
                var dataArray = data[i] as object[];
                var objectsArray = objects[i] as object[];
                if (dataArray != null && objectsArray != null)
                {
                    // When both inner arrays are non-empty, only their first elements are
                    // descended into, and later elements are not visited.
                    if (dataArray.Length > 0 && objectsArray.Length > 0)
                    {
                        var data0 = dataArray[0] as object[];
                        var objects0 = objectsArray[0] as object[];

                        bool equals = EqualsRecursive(data0, objects0);
                        if (!equals)
                        {
                            return false;
                        }
                    }
                    else if ((dataArray.Length == 0 && objectsArray.Length > 0) || ((dataArray.Length > 0 && objectsArray.Length == 0)))
                    {
                        return false;
                    }
                }
                else if ((dataArray != null) || (objectsArray != null))
                {
                    // Reached when exactly one side holds an array.
                    return false;
                }

            }

            return true;
        }
    }
}
