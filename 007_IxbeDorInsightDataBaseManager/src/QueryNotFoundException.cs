using System;
using System.IO;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>
    /// Thrown when a bundled SQL script file is missing.
    /// </summary>
    public class QueryNotFoundException : FileNotFoundException
    {
        public QueryNotFoundException(string fileName)
            : base(string.Format("SQL script '{0}' not found.", fileName), fileName)
        {
        }
    }
}
