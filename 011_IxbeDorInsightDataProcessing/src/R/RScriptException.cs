/*
 * An exception type for failed R script execution, derived from DataProcessingException, with
 * static helpers that build the message text from an error and the script or scripts that produced
 * it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.R
{
    [Serializable]
    public class RScriptException : DataProcessingException
    {
        public RScriptException()
        {
        }

        /// <summary>
        /// The single-message form passes true to the base constructor together with the message
        /// and inner exception.
        /// </summary>
        public RScriptException(string message, Exception innerException = null) :
            base(message, true, innerException)
        {
        }

        public RScriptException(string message, string clientMessage, Exception innerException = null) :
            base(message, clientMessage, innerException)
        {
        }

        protected RScriptException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        public static string FormatMessage(string error, IEnumerable<string> scripts)
        {
            // Several scripts are joined with one blank line between them, the same separator
            // RScript Join uses.
            var scriptText = string.Join(string.Concat(Environment.NewLine, Environment.NewLine), scripts);

            return FormatMessage(error, scriptText);
        }

        public static string FormatMessage(string error, string script)
        {
            // The layout is a header line, the error, a blank line, a "Script:" line, then the
            // script. For example, error "E" and script "S" give "Script execution ended with
            // error:", "E", an empty line, "Script:", "S".
            return string.Format(
                "Script execution ended with error:{0}" +
                "{1}" +
                "{0}" +
                "{0}" +
                "Script:" +
                "{0}" +
                "{2}",
                Environment.NewLine,
                error,
                script);
        }
    }
}
