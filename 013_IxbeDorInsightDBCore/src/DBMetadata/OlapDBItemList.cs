/*
 * OLAP container item that adds a dimension type string to the column list it inherits from
 * DBItemsList.
 */
using System;

namespace IxbeDor.Insight.DBCore.DBMetadata
{
	[Serializable]
	[System.Diagnostics.DebuggerDisplay("{Name} - {ID}")]
	public class OlapDBItemList : DBItemsList
	{
		private string _dimensionType;

		#region Constructors

		public OlapDBItemList()
		{
		}

		public OlapDBItemList(string name, string id)
			: base(name, id)
		{
		}

		/// <summary>
		/// Uses the name as the ID too, so both carry the same text.
		/// </summary>
		public OlapDBItemList(string name)
			: base(name, name)
		{
		}
		#endregion

        #region Properties

		public string DimensionType
		{
			get { return _dimensionType; }
			set { _dimensionType = value; }
		}

		#endregion
	}
}
