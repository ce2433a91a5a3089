/*
 * Holds one index's name, clustered flag, function-based flag, expression and column set, as
 * IndexCollection fills them in.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataBaseManager
{
    public class IndexItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Index name</param>
        /// <param name="clustered">Clustered index or not.</param>
        /// <param name="columns">Columns list.</param>
        public IndexItem(string name, bool clustered, params string[] columns)
            : this(name, clustered,false,null, columns)
        {
        }

        /// <summary>
        /// Columns are copied into a HashSet, so duplicate names collapse and insertion order is
        /// not guaranteed to be kept.
        /// </summary>
        public IndexItem(string name, bool clustered,bool isFuctionBased, string expression, params string[] columns)
        {
            _name = name;
            _clustered = clustered;
            _isFunctionBased = isFuctionBased;
            _expression = expression;
            foreach (string c in columns)
            {
                _columns.Add(c);
            }
        }

        private string _name;
        private bool _clustered;
        private bool _isFunctionBased;
        private bool _isDeleted;
        private string _expression;
        /// <summary>
        /// Starts empty, so IndexCollection can create an item with no columns and add them one row
        /// at a time.
        /// </summary>
        private HashSet<string> _columns = new HashSet<string>();

        /// <summary>
        /// Index name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether index is clustered.
        /// </summary>
        public bool Clustered
        {
            get { return _clustered; }
            set { _clustered = value; }
        }

        /// <summary>
        /// Columns list
        /// </summary>
        public HashSet<string> Columns
        {
            get { return _columns; }
            // The setter swaps the whole set, and every holder of this item sees the new columns
            // at once.
            set { _columns = value; }
        }

        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        /// <summary>
        /// Expression and IsFunctionBased have no setters and keep their constructor values.
        /// </summary>
        public string Expression
        {
            get { return _expression; }
        }

        public bool IsFunctionBased
        {
            get { return _isFunctionBased; }
        }
    }
}
