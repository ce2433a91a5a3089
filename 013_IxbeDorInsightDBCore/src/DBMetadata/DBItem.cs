/*
 * Holds a mutable name and identifier pair for a database metadata item, with no validation on
 * either value.
 */
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.DBMetadata
{
    [DebuggerDisplay("{Name} - {ID}")]
    public class DBItem
    {
        private string _name;
        private string _id;

        public DBItem()
        {
            
        }

        /// <summary>
        /// Derived types can set both values at once; the public parameterless constructor leaves
        /// both null.
        /// </summary>
        protected DBItem(string name, string id)
        {
            this._name = name;
            this._id = id;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string ID
        {
            get => _id;
            set => _id = value;
        }
    }
}
