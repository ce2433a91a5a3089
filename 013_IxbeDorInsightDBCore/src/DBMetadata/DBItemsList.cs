/*
 * Named metadata item that holds an ordered list of child DBItem entries, such as the columns of a
 * table or query.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.DBMetadata
{
	/// <summary>
	/// Structure that keeps information about columns in queries or tables
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{Name} - {ID}")]
	public class DBItemsList: DBItem
	{
		#region Constructors

		public DBItemsList()
		{
		}

		public DBItemsList(string name, string id) : base(name, id)
		{
		}

		#endregion

		#region Properties

		public List<DBItem> Columns
		{
			get { return _columns; }
			set { _columns = value; }
		}
       
        #endregion
        
        #region Fields

        /// <summary>
        /// Starts empty, so Columns is non-null until a caller assigns null through the setter.
        /// </summary>
        private List<DBItem> _columns = new List<DBItem>();

	    #endregion
	}
}
