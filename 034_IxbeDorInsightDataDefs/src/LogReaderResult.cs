/*
 * Holds a named block of log text in a StringBuilder, which may be null, plus a message list that
 * starts empty.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    public class LogReaderResult
    {
        public string Name { get; set; }

        public StringBuilder Logs { get; set; }

        public List<string> Messages { get; set; } = new List<string>();
    }
}
