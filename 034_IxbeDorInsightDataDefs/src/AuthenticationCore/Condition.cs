using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
	/// <summary>
	/// Data of profile condition.
	/// </summary>
	[DataContract]
	public class Condition : InsightObject
	{
		#region Private Data
		/// <summary>
		/// Role id.
		/// </summary>
		private Guid _roleId;
		/// <summary>
		/// Property to check.
		/// </summary>
		private string _property;
		/// <summary>
		/// Operation of checking.
		/// </summary>
		private EOperation _operation;
		/// <summary>
		/// Value of property.
		/// </summary>
		private string _value;
		#endregion
		/// <summary>
		/// Initialize class instance.
		/// </summary>
		public Condition() {}
		/// <summary>
		/// Initialize class instance with specified parameters.
		/// </summary>
		/// <param name="conditionId">Condition id.</param>
		/// <param name="roleId">Role id.</param>
		/// <param name="property">Property to check.</param>
		/// <param name="operation">Operation of checking.</param>
		/// <param name="value">Value of property.</param>
		public Condition(Guid conditionId, Guid roleId, string property, EOperation operation, string value)
		{
			// Arguments are stored unchecked, so a null property or value, or an empty role Guid,
			// is accepted.
			this.Id = conditionId;
			this._roleId = roleId;
			this._property = property;
			this._operation = operation;
			this._value = value;
		}

		#region Public Properties
		/// <summary>
		/// Gets or sets the Role Id.
		/// </summary>
		[XmlIgnore]
		public Guid RoleId
		{
			// RoleId has no DataMember and is XmlIgnore, so the role link is dropped whenever a
			// Condition is serialized through the data contract or as XML.
			get
			{
				return _roleId;
			}
			set
			{
				_roleId = value;
			}
		}
		/// <summary>
		/// Gets or sets users property.
		/// </summary>
		[DataMember]
		public string Property
		{
			get
			{
				return _property;
			}
			set
			{
				_property = value;
			}
		}
		/// <summary>
		/// Gets or sets cheking operation.
		/// </summary>
		[DataMember]
		public EOperation Operation
		{
			get
			{
				return _operation;
			}
			set
			{
				_operation = value;
			}
		}
		/// <summary>
		/// Gets or sets value.
		/// </summary>
		[DataMember]
		public string Value
		{
			// Kept as text whatever the operation; nothing here parses or compares it.
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}
		#endregion
	}
}
