using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DBCore.DBMetadata
{
	/// <summary>
	/// Structure that keeps information about columns from OLAP level
	/// </summary>
	[Serializable]
	public class DBOlapItem : DBItem
	{
		/// <summary>
		/// Held as a plain string, with no check that it is set before the item is used in a query.
		/// </summary>
		private string _fullName;
		private string _type;
		private string _hierarchy;
		/// <summary>
		/// Position of the level within its hierarchy. It defaults to 0 when never set.
		/// </summary>
		private int _serialNumber; 
		private string _levelType;
		/// <summary>
		/// Defaults to false. Only a setter call changes it.
		/// </summary>
		private bool _isKey;

		#region Constructors

		public DBOlapItem()
		{
		}

		public DBOlapItem(string name, string id)
			: base(name, id)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Not initialised, so this stays null until assigned. Check for null before iterating it.
		/// </summary>
		public List<OlapLevelProperty> LevelProperties { get; set; }

		/// <summary>
		/// Level full name. This parameter must be set always if this item uses for displaing in query
		/// </summary>
		public string FullName
		{
			get { return _fullName; }
			set { _fullName = value; }
		}
		/// <summary>
		/// Type of Level
		/// </summary>
		public string Type
		{
			get { return _type; }
			set { _type = value; }
		}
		/// <summary>
		/// Name of hierarchy
		/// </summary>
		public string Hierarchy
		{
			get { return _hierarchy; }
			set { _hierarchy = value; }
		}

		/// <summary>
		/// Level serial number in hierarchy
		/// </summary>
		public int SerialNumber
		{
			get { return _serialNumber; }
			set { _serialNumber = value; }
		}
	
		/// <summary>
		/// Type of Level
		/// </summary>
		public string LevelType
		{
			get { return _levelType; }
			set { _levelType = value; }
		}
		/// <summary>
		/// Is this level key in other hierarchy
		/// </summary>
		public bool IsKey
		{
			get { return _isKey; }
			set { _isKey = value; }
		}
		#endregion
	}
}
