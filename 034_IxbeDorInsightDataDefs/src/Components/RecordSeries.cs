/*
 * Series bound to a field of a record document. It holds a reference to the record, the field
 * path, a roll-up method and a dimension filter, plus grouping and edit flags.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;

namespace IxbeDor.Insight.DataDefs.Components
{
	[DataContract]
	[DebuggerDisplay("{FieldPath}")]
	public class RecordSeries : BaseSeries
	{
		#region Private members
		private DocumentReference<RecordDocument> _record;
		private bool _inGroup;
		private bool _allowEdit;
		private string _fieldPath = string.Empty;
		private RecordRollUpMethod _rollUpMethod = new RecordRollUpMethod(EStatementType.EmptyStatement);
		#endregion

		#region Properties
		/// <summary>
		/// Dimension values the series' records are limited to.
		/// </summary>
		[DataMember]
		public DataService.DimensionFilter DimensionFilter { get; set; } = new DataService.DimensionFilter();

		[DataMember]
		[Browsable(false)]
		public DocumentReference<RecordDocument> Record
		{
			get { return _record; }
			set { _record = value; }
		}

		[DataMember]
		[ReadOnly(true)]
		[DisplayName("Field ID")]
		public virtual string FieldPath
		{
			get { return _fieldPath; }
			set { _fieldPath = value; }
		}

		[DataMember]
		[Browsable(false)]
		public RecordRollUpMethod RollUpMethod
		{
			get { return _rollUpMethod; }
			set { _rollUpMethod = value; }
		}

		[DataMember]
		[DisplayName("In group")]
		public bool InGroup
		{
			get { return _inGroup; }
			set { _inGroup = value; }
		}

		[DataMember]
		[DisplayName("Allow edit")]
		public bool AllowEdit
		{
			get { return _allowEdit; }
			set { _allowEdit = value; }
		}

		public bool HasAggregation
		{
			// True whenever the roll-up type is anything but EmptyStatement. The default method
			// uses EmptyStatement, so a new series reports false. RollUpMethod must not be null
			// here.
			get { return !(RollUpMethod.RollUpType == EStatementType.EmptyStatement); }
		}

		public bool IsEmpty
		{
			// Empty when no record is referenced or the reference carries Guid.Empty. The null
			// check runs first, so Id is read only on a non-null reference.
			get { return _record==null || _record.Id == Guid.Empty; }
		}
		#endregion
	}
}
