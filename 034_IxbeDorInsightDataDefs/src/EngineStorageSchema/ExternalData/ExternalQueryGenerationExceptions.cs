/*
 * Exceptions raised while generating queries. GenerateQueryException holds either one missing
 * field name or a list of them and turns this into a user-facing text through VisualMessage. The
 * from-part and where-part subclasses wrap an inner exception with a fixed message. The
 * message-and-inner constructor sets neither field, so its VisualMessage is the generic sentence.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    public class GenerateQueryException : Exception
    {
        private string _fieldName;
        private List<string> _fieldNames;

        public string VisualMessage
        {
            get
            {
                // A list takes priority over a single name. For example, names ["A","B"] produce
                // "...longer exist:\r\nA, B. " followed by the review advice.
                if (_fieldNames != null)
                    return string.Format(
						"The record definition includes some fields which not longer exist:\r\n{0}. " +
                        "\r\nSuch fields are marked as (Not found) in the definitions of derived fields and relations." +
                        "\r\nPlease review all derived fields and relations, making sure the (Not found) fields are replaced.",
                        string.Join(", ", _fieldNames.ToArray()));
                // A null or empty name gives only the generic sentence; otherwise the name is
                // appended after "Field name: ".
                return string.IsNullOrEmpty(_fieldName) ? "The mapping uses a non-existent field." : "The mapping uses a non-existent field. Field name: " + _fieldName;
            }
        }

        /// <summary>
        /// No message is passed to Exception here, so Message keeps its default and the field name
        /// is reached only through VisualMessage.
        /// </summary>
        public GenerateQueryException(string fieldName)
        {
            _fieldName = fieldName;
        }

        public GenerateQueryException(List<string> fieldName)
        {
            _fieldNames = fieldName;
        }

        public GenerateQueryException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class GenerateFromPartException : GenerateQueryException
    {
        public GenerateFromPartException(Exception innerException) : base("Can`t construct from query part.", innerException)
        {
        }
    }

    public class GenerateWherePartException : GenerateQueryException
    {
        public GenerateWherePartException(Exception innerException) : base("Can`t construct where query part.", innerException)
        {
        }
    }
}
