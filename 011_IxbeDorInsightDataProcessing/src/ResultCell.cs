/*
 * Holds one immutable result cell: a value, an optional translation, an optional original value
 * and a read-only map of sub-aggregations keyed by AggregationKind. The constructor normalizes the
 * sub-aggregation input through CreateSubAggregations. Each With* method returns a new cell that
 * copies the other fields rather than changing this one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class ResultCell : IResultValue
	{
		public ResultCell
			( object                                     value         = null,
				object                                     translation   = null,
				object                                     original      = null,
				IEnumerable<KeyValuePair<AggregationKind, object>> subaggregations = null
			)
		{
			Value            = value;
			Translation      = translation;
			OriginalValue    = original;
			SubAggregations  = CreateSubAggregations(subaggregations);		}

		/// <summary>
		/// Shared cell with every field null and empty sub-aggregations.
		/// </summary>
		public static ResultCell Empty => empty;

		// ReSharper disable once UnusedMember.Local
		[DataMember(Name = "Original", EmitDefaultValue = false)]
		private object                       OriginalValue { get; set; }
		/// <summary>
		/// Falls back to Value when no original was stored, so new ResultCell(5) reports Original
		/// 5.
		/// </summary>
		public  object                       Original      => OriginalValue      ?? Value;

		private static ReadOnlyDictionary<AggregationKind, object> CreateSubAggregations(IEnumerable<KeyValuePair<AggregationKind, object>> source)
		{
			if(source == null)
				return Sequence.EmptyReadOnlyDictionary<AggregationKind, object>();

			// A collection that reports Count 0 gets the shared empty dictionary without building
			// one; other empty sequences still go through ToDictionary.
			if((source as IReadOnlyCollection<KeyValuePair<AggregationKind, object>>)?.Count == 0)
				return Sequence.EmptyReadOnlyDictionary<AggregationKind, object>();

			return source.ToDictionary().AsReadOnly();
		}

		[DataMember]
		public ReadOnlyDictionary<AggregationKind, object> SubAggregations    { get; private set; }
		/// <summary>
		/// With updateOriginal true the current Value becomes the original: a cell with Value 5 and
		/// no original gives, after WithValue(7, true), Value 7 and Original 5. With false the
		/// stored original stays null, so Original follows the new value, 7.
		/// </summary>
		public  ResultCell                                 WithValue          ( object value,                                     bool updateOriginal = false ) => new ResultCell( value, Translation, updateOriginal ? Value : OriginalValue, SubAggregations );
		public  ResultCell                                 WithTranslation    ( object translation                                                            ) => new ResultCell( Value, translation, OriginalValue, SubAggregations );
		public  ResultCell                                 WithSubAggragations( IEnumerable<KeyValuePair<AggregationKind, object>> subaggregations               ) => new ResultCell( Value, Translation, OriginalValue,subaggregations );

		// ReSharper disable once UnusedMember.Local
		private static readonly ResultCell empty = new ResultCell(null, null, null, null);

		/// <inheritdoc />
		public override string ToString() => ResultExtensions.ToString(this);

		[DataMember]
		public object Value       { get; private set; }

		[DataMember(EmitDefaultValue = false)]
		public object Translation { get; private set; }
	}
}
