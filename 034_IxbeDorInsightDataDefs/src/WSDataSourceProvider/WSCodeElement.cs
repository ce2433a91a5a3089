using System;
using System.Collections.Generic;
using System.Text;
using DBMetadata = IxbeDor.Insight.DBCore.DBMetadata;

namespace IxbeDor.Insight.DataDefs.WSDataSourceProvider
{
    /// <summary>
    /// One nesting level of the code WSCodeGenerator writes for a web-service result: the variable
    /// that holds the level's object (or loop item), the code line that declares it, the output
    /// fields read at this level and the next (inner) level.
    /// </summary>
    public class WSCodeElement
    {
        private readonly StringBuilder _builder = new StringBuilder();
        private readonly List<DBMetadata.IWSItem> _fieldIndex = new List<DBMetadata.IWSItem>();
        private List<string> _fieldAccessor = new List<string>();

        public WSCodeElement(Type type, string variableName, DBMetadata.IWSItem item, int depth)
        {
            Type = type;
            VariableName = variableName;
            Item = item;
            Depth = depth;
        }

        /// <summary>
        /// Type of the level's variable (the item type of a list).
        /// </summary>
        public Type Type { get; private set; }

        public string VariableName { get; private set; }

        /// <summary>
        /// The method or list the level was made for.
        /// </summary>
        public DBMetadata.IWSItem Item { get; private set; }

        /// <summary>
        /// 0 for the method's result, one more for each nested list.
        /// </summary>
        public int Depth { get; private set; }

        /// <summary>
        /// The declaring line (assignment or foreach head) of the level.
        /// </summary>
        public StringBuilder Builder
        {
            get { return _builder; }
        }

        /// <summary>
        /// The declaring line opens a block (a foreach).
        /// </summary>
        public bool NeedBracket { get; set; }

        /// <summary>
        /// Expression the level's variable is read from.
        /// </summary>
        public string SourceVariable { get; set; }

        /// <summary>
        /// Output fields read at this level.
        /// </summary>
        public List<DBMetadata.IWSItem> FieldIndex
        {
            get { return _fieldIndex; }
        }

        public List<string> FieldAccessor
        {
            get { return _fieldAccessor; }
            set { _fieldAccessor = value ?? new List<string>(); }
        }

        /// <summary>
        /// The next inner level (levels form one chain).
        /// </summary>
        public WSCodeElement ChildElements { get; set; }

        /// <summary>
        /// The level the code is nested in.
        /// </summary>
        public WSCodeElement Parent { get; set; }

        /// <summary>
        /// The level of the list the item belongs to in the web-service's own structure.
        /// </summary>
        public WSCodeElement RealParent { get; set; }
    }
}
