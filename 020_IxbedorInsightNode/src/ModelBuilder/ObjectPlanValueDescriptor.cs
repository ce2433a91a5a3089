using System;

using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	/// <summary>
	/// Identifie a field's type descriptor used by a <see cref="ObjectPlanDescriptor"/>. 
	/// </summary>
	internal sealed class ObjectPlanValueDescriptor
	{
		private ObjectPlanValueDescriptor(ObjectId objectId, DimensionMetadata metadata)
		{
			if (metadata == null)
			{
				throw new ArgumentNullException("metadata");
			}
			this.ObjectId = objectId;
			this.Metadata = metadata;
		}

		/// <summary>
		/// Gets the object's id reponsible for the member.
		/// </summary>
		public ObjectId ObjectId { get; private set; }

		/// <summary>
		/// Gets the metadata used for the creation of a member.
		/// </summary>
		public DimensionMetadata Metadata { get; private set; }

		/// <summary>
		/// Gets the member's type descriptor.
		/// </summary>
		public FieldTypeDescriptor TypeDescriptor { get; private set; }

		/// <summary>
		/// Indicates whether a member represents a row time.
		/// </summary>
		public bool IsRowTime { get; private set; }

		/// <summary>
		/// Gets the metric metadata.
		/// </summary>
		public MetricObjectMetadata Metric { get; private set; }

		/// <summary>
		/// Indicates whether Bit-optimization should set nullable bits.
		/// </summary>
		public bool IsBitNullable { get; set; }

		/// <summary>
		/// Indicates whether Bit-optimization should set boolean bits.
		/// </summary>
		public bool IsBitBoolean { get; set; }

		/// <summary>
		/// Indicates whether member is nullable.
		/// </summary>
		public bool IsNullable { get; set; }

		/// <summary>
		/// Indicates whether member is a process attribute.
		/// </summary>
		public bool IsProcessAttribute { get; private set; }

		/// <summary>
		/// Creates new instance of <see cref="ObjectPlanValueDescriptor"/>.
		/// </summary>
		/// <param name="objectId">Object id.</param>
		/// <param name="metadata">Field metadata.</param>
		/// <param name="isRowTime">Indicates if the member represents a row time.</param>
		/// <param name="useBitOptimization">Indicates whether bit optimization is used.</param>
		/// <param name="dimensionPlan">Optimization strategies.</param>
		public static ObjectPlanValueDescriptor Create(ObjectId objectId, DimensionMetadata metadata, bool isRowTime = false, bool useBitOptimization = false, DimensionPlan dimensionPlan = null)
		{
			var result = new ObjectPlanValueDescriptor(objectId, metadata)
			{
				IsRowTime = isRowTime
			};
			result.LoadType(metadata, useBitOptimization, dimensionPlan);
			return result;
		}

		/// <summary>
		/// Creates new instance of <see cref="ObjectPlanValueDescriptor"/>.
		/// </summary>
		/// <param name="objectId">Object id.</param>
		/// <param name="metric">Metric metadata.</param>
		/// <param name="useBitOptimization">Indicates whether bit optimization is used.</param>
		public static ObjectPlanValueDescriptor CreateValue(ObjectId objectId, MetricObjectMetadata metric, bool useBitOptimization)
		{
			if (metric == null)
			{
				throw new ArgumentNullException("metric");
			}

			var result = new ObjectPlanValueDescriptor(objectId, metric.Value)
			{
				Metric = metric
			};
			result.LoadType(metric.Value, useBitOptimization);
			return result;
		}

		/// <summary>
		/// Creates new instance of <see cref="ObjectPlanValueDescriptor"/>.
		/// </summary>
		/// <param name="objectId">Object id.</param>
		/// <param name="metadata">Field metadata.</param>
		/// <param name="useBitOptimization">Indicates whether bit optimization is used.</param>
		public static ObjectPlanValueDescriptor CreateProcessAttribute(ObjectId objectId, DimensionMetadata metadata, bool useBitOptimization)
		{
			var result = new ObjectPlanValueDescriptor(objectId, metadata)
			{
				IsProcessAttribute = true
			};
			result.LoadType(metadata, useBitOptimization);
			return result;
		}

		/// <summary>
		/// Loads type descriptor considerong meta data and optimization flags.
		/// </summary>
		/// <param name="metadata">Field metadata.</param>
		/// <param name="useBitOptimization">Indicates whether bit optimization is used.</param>
		/// <param name="dimensionPlan">Optimization strategies.</param>
		private void LoadType(DimensionMetadata metadata, bool useBitOptimization = false, DimensionPlan dimensionPlan = null)
		{
			if (metadata == null)
			{
				throw new ArgumentNullException("metadata");
			}

			var optimization = dimensionPlan == null ? null : dimensionPlan.Optimization;
			// An explicit dimension type wins over dictionary encoding and over the field's own
			// kind.
			if ((optimization != null) && optimization.DimensionType.HasValue)
			{
				this.TypeDescriptor = FieldTypeDescriptor.CreateFromTypeCode(optimization.DimensionType.Value);
			}
			else if ((optimization != null) && (optimization.DictionarySize > 0))
			{
				//	Dictionaries indices can be encoded with smaller bits.
				//	However we need to use at leat Int32 for large dictionaries.
				if (optimization.DictionarySize <= 256)
				{
					//	We use Byte for dictionary size <= 256 for reducing memory usage
					//	by initial values of DynamicArray<>. Otherwise, Byte is equal to SByte.
					this.TypeDescriptor = FieldTypeDescriptor.CreateFromTypeCode(TypeCode.Byte);
				}
				else if (optimization.DictionarySize <= 65536)
				{
					// Up to 65536 dictionary entries fit in UInt16 indices; larger dictionaries
					// fall through to Int32.
					this.TypeDescriptor = FieldTypeDescriptor.CreateFromTypeCode(TypeCode.UInt16);
				}
				else
				{
					this.TypeDescriptor = FieldTypeDescriptor.CreateFromTypeCode(TypeCode.Int32);
				}
			}
			else if (metadata.Type.IsStringOrText())
			{
				if ((optimization != null) && optimization.IsAsciiString)
				{
					//	The field will be stored in ASCII direct model
					this.TypeDescriptor = FieldTypeDescriptor.CreateByteArrayType();
				}
				else
				{
					this.TypeDescriptor = FieldTypeDescriptor.CreateFromTypeCode(TypeCode.String);
				}
			}
			else
			{
				this.TypeDescriptor = FieldTypeDescriptor.CreateFromTypeKind(metadata.Type.Kind);
			}

			// Nullability applies only to value types, and with an optimization only when it is
			// not marked non-nullable and either forces a type or uses no dictionary.
			this.IsNullable = this.TypeDescriptor.IsValueType && 
				metadata.Type.IsNullable &&
				(optimization == null || (!optimization.IsNotNullable && ((optimization.DimensionType.HasValue || (optimization.DictionarySize == 0)))));
			// Bit flags are set only with bit optimization, and the boolean one only for Boolean
			// storage.
			this.IsBitNullable = useBitOptimization && this.IsNullable;
			this.IsBitBoolean = useBitOptimization && (this.TypeDescriptor.TypeCode == TypeCode.Boolean);
		}
	}
}
