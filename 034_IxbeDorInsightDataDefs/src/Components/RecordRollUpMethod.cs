using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.KPITypeData;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Components
{
	/// <summary>
	/// Equality covers RollUpType, ReferencedField and DisplayText together. Two methods with the
	/// same RollUpType but different display text are therefore unequal.
	/// </summary>
	[DataContract]
	[DebuggerDisplay("AggType={RollUpType}")]
	public class RecordRollUpMethod : IEquatable<RecordRollUpMethod>
	{
		#region Private members
		private string _displayText;
		private EStatementType _rollUpType;
		private string _referencedField;
		#endregion

		#region Properties

		/// <summary>
		/// String representation of the roll up method.
		/// </summary>
		[DataMember]
		[JsonConverter(typeof(JsonTextLocalizationConverter))]
		public string DisplayText
		{
			get { return _displayText; }
			set { _displayText = value; }
		}

		/// <summary>
		/// Statement type corresponding to the roll up method.
		/// </summary>
		[DataMember]
		public EStatementType RollUpType
		{
			get { return _rollUpType; }
			set { _rollUpType = value; }
		}

		/// <summary>
		/// Referenced field path. This property is used by ratio types aggregation.
		/// </summary>
		[DataMember]
		[Browsable(false)]
		public string ReferencedField
		{
			get { return _referencedField; }
			set { _referencedField = value; }
		}
		#endregion

		/// <summary>
		/// Standard constructor.
		/// </summary>
		public RecordRollUpMethod()
		{
			// Set explicitly so that a new method reports no aggregation through
			// RecordSeries.HasAggregation.
			RollUpType = EStatementType.EmptyStatement;
		}

		public RecordRollUpMethod(EStatementType rollUpType)
		{
			RollUpType = rollUpType;
		}

		#region IEquatable implementation
		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <returns>
		/// true if the current object is equal to the other parameter; otherwise, false.
		/// </returns>
		/// <param name="other">An object to compare with this object.
		/// </param>
		public bool Equals(RecordRollUpMethod other)
		{
			// A null argument yields false. Strings compare ordinally, and two null strings count
			// as equal.
			return !ReferenceEquals(other, null) && other.RollUpType == RollUpType && other.ReferencedField == ReferencedField && other.DisplayText == DisplayText;
		}
		#endregion
	}
}
