using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using JetBrains.Annotations;
#pragma warning disable 618

namespace Ixbedor.Insight.Node.ModelBuilder
{
	/// <summary>
	/// Class that provides function for node model calculating its size.
	/// </summary>
    public sealed class NodeModelSizeCalculator
    {
		/// <summary>
		/// Header sizes per platform: 8 bytes in a 32-bit process, 16 in a 64-bit one.
		/// </summary>
		private const int ObjectSize32 = 8;

		private const int ObjectSize64 = 16;

		/// <summary>
		/// Objects are rounded up to 4 bytes in a 32-bit process and 8 in a 64-bit one.
		/// </summary>
		private const int ObjectShift32 = 4;

		private const int ObjectShift64 = 8;

		public static ObjectPlanDescriptor CreateObjectPlanDescriptor([NotNull]ObjectPlan objectPlan, [NotNull]ObjectMetadata metadata, bool useBitOptimization = false)
		{
			return NodeModelDescriptorBuilder.CreateObjectPlanDescriptor(objectPlan, metadata, useBitOptimization);
		}

		public static int GetModelSize([NotNull]ObjectPlanDescriptor planDescriptor)
		{
			if (planDescriptor == null)
			{
				throw new ArgumentNullException("planDescriptor");
			}
			// Static fields live outside each instance, so only instance fields count toward the
			// size.
			var results = planDescriptor.Fields.Values.Where(field => !field.IsStatic).Select(field => GetMinimalSizeOfField(field));
			return NormalizeSize(ObjectOverhead + results.Sum());
		}

		public static IReadOnlyDictionary<string, Type> GetDimensionTypes([NotNull]ObjectPlanDescriptor descriptor)
		{
			if (descriptor == null)
			{
				throw new ArgumentNullException("descriptor");
			}
			// ToDictionary throws if two dimension properties share the same metadata key.
			return
				descriptor.Properties.Values
					.Where(item =>
						   (item.DescriptorKind == DescriptorKind.Value) &&
						   (item.Metadata != null) &&
						   (item.Metadata.Kind == DimensionPurpose.Dimension))
					.ToDictionary(item => item.Metadata.Key, item => item.TypeDescriptor.SystemType)
					.AsReadOnly();
		}

		/// <summary>
		/// Gets the size of the <paramref name="field"/> not including bit fields and reference
		/// overhead.
		/// </summary>
		/// <param name="field">Fiels to calculate. Could not be null.</param>
		/// <returns>Size of the selected field.</returns>
		private static int GetMinimalSizeOfField(ObjectPlanFieldDescriptor field)
		{
			if (field == null)
			{
				throw new ArgumentNullException("field");
			}
			var fieldTypeDescriptor = field.TypeDescriptor;
			// The nullable check decides whether Nullable<T> padding is added; bit-nullable fields
			// were already made non-nullable.
			return fieldTypeDescriptor.IsNullable ?
				GetNullableTypeSize(fieldTypeDescriptor) :
				GetValueTypeSize(fieldTypeDescriptor);
		}

		private static int NormalizeSize(int size)
		{
			// Rounds up to the alignment; for a 64-bit object of 16 + 13 = 29 bytes, delta is 5
			// and the result is 32.
			var delta = size%ObjectShift;
			if (delta == 0)
			{
				return size;
			}
			return size - delta + ObjectShift;
		}

		#region Platform dependent fields

		/// <summary>
		/// Gets the size of the object overhead for current platform.
		/// </summary>
		private static int ObjectOverhead
		{
			get
			{
				return Environment.Is64BitProcess ? ObjectSize64 : ObjectSize32;
			}
		}

		private static int ObjectShift
		{
			get
			{
				return Environment.Is64BitProcess ? ObjectShift64 : ObjectShift32;
			}
		}

		private static int ObjectReferenceSize
		{
			get { return Environment.Is64BitProcess ? 8 : 4; }
		}

		#endregion Platform dependent fields

		#region Type size calculations

		/// <summary>
		/// Returns the size of not nullable fields.
		/// </summary>
		/// <param name="typeDescriptor">Descriptor of type to calculate.</param>
		/// <returns>Size of not nullable field of type in bytes.</returns>
		private static int GetValueTypeSize([NotNull]FieldTypeDescriptor typeDescriptor)
		{
			if (typeDescriptor == null)
			{
				throw new ArgumentNullException("typeDescriptor");
			}
			switch (typeDescriptor.TypeCode)
			{
				case TypeCode.Boolean:
					return 1;
				case TypeCode.Char:
					return 2;
				case TypeCode.Single:
					return 4;
				case TypeCode.Double:
					return 8;
				case TypeCode.Int16:
					return 2;
				case TypeCode.UInt16:
					return 2;
				case TypeCode.Int32:
					return 4;
				case TypeCode.UInt32:
					return 4;
				case TypeCode.Int64:
					return 8;
				case TypeCode.UInt64:
					return 8;
				case TypeCode.SByte:
					return 1;
				case TypeCode.Byte:
					return 1;
				case TypeCode.Object:
					if (typeDescriptor.SystemType == typeof(Guid))
					{
						return 16;
					}
					// Any other object type counts as a reference, not as its full contents.
					return ObjectReferenceSize;
				case TypeCode.String:
					return ObjectReferenceSize;
				case TypeCode.DateTime:
					return 8;
				default:
					// Unlisted type codes add nothing to the estimate.
					return 0;
			}
		}

		/// <summary>
		/// Returns the size of nullable fields.
		/// </summary>
		/// <param name="typeDescriptor">Descriptor of type to calculate.</param>
		/// <returns>Size of nullable field of type in bytes.</returns>
		private static int GetNullableTypeSize([NotNull]FieldTypeDescriptor typeDescriptor)
		{
			if (typeDescriptor == null)
			{
				throw new ArgumentNullException("typeDescriptor");
			}
			switch (typeDescriptor.TypeCode)
			{
				case TypeCode.Boolean:
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Char:
					// Nullable<T> adds a bool flag padded to the platform word: 4 bytes in a
					// 32-bit process, 8 in a 64-bit one.
					return Environment.Is64BitProcess ? 8 : 4;
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Single:
					// Int32 plus a flag, padded to 8 on both platforms.
					return 8;
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Double:
					return 16;
				case TypeCode.Object:
					if (typeDescriptor.SystemType == typeof(Guid))
					{
						// Guid is 16 bytes plus a platform-word flag: 24 in a 64-bit process.
						return (Environment.Is64BitProcess ? 8 : 4) + 16;
					}
					return ObjectReferenceSize;
				case TypeCode.String:
					return ObjectReferenceSize;
				case TypeCode.DateTime:
					return (Environment.Is64BitProcess ? 8 : 4) + 8;
				default:
					return 0;
			}
		}

		#endregion Type size calculations
	}

	/// <summary>
	/// Calculates number of bit optimization fields required for use and how to set and get their values.
	/// </summary>
	sealed class BitOptimizationHelper
	{
		/// <summary>
		/// Indexes start at 1, so the first flag field is named BitOptimizedBoolField_1.
		/// </summary>
		public BitOptimizationHelper()
		{
			HelperIndex = 1;
			BoolOptimizations = new Dictionary<string, BitOptimization>();
			NullableOptimizations = new Dictionary<string, BitOptimization>();
		}

		/// <summary>
		/// Gets the index of the current <see cref="BitOptimizer"/>.
		/// </summary>
		private int HelperIndex { get; set; }

		/// <summary>
		/// Gets or sets the current <see cref="BitOptimizer"/> used for calculation.
		/// </summary>
		private BitOptimizer CurrentOptimizer { get; set; }

		/// <summary>
		/// Returns dictionary for each optimized boolean field with it's parameters.
		/// </summary>
		private Dictionary<string, BitOptimization> BoolOptimizations { get; set; }

		/// <summary>
		/// Returns dictionary for each optimized nullable field with it's parameters.
		/// </summary>
		private Dictionary<string, BitOptimization> NullableOptimizations { get; set; }

		/// <summary>
		/// Gets the <see cref="BitOptimization"/> for descriptor with IsBitBoolean=true.
		/// </summary>
		/// <param name="descriptor">The descriptor to get bit optimization. Could not be null.</param>
		/// <returns>The <see cref="BitOptimization"/> for selected descirptor.</returns>
		public BitOptimization GetBoolOptimization([NotNull]ObjectPlanValueDescriptor descriptor)
		{
			if (descriptor == null)
			{
				throw new ArgumentNullException("descriptor");
			}
			if (!descriptor.IsBitBoolean)
			{
				throw new ArgumentException("descriptor.IsBitBoolean != true", "descriptor");
			}
			BitOptimization result;
			// Keyed by metadata key, so asking again for the same key returns the same bit instead
			// of a new one.
			if (!BoolOptimizations.TryGetValue(descriptor.Metadata.Key, out result))
			{
				// Bool and nullable flags share the current optimizer, so one Int32 field can hold
				// bits of both kinds.
				if (CurrentOptimizer == null || CurrentOptimizer.IsFull)
				{
					CurrentOptimizer = new BitOptimizer(HelperIndex++);
				}
				result = CurrentOptimizer.CreateNew();
				BoolOptimizations.Add(descriptor.Metadata.Key, result);
			}
			return result;
		}

		/// <summary>
		/// Gets the <see cref="BitOptimization"/> for descriptor with IsBitNullable=true.
		/// </summary>
		/// <param name="descriptor">The descriptor to get bit optimization. Could not be null.</param>
		/// <returns>The <see cref="BitOptimization"/> for selected descirptor.</returns>
		public BitOptimization GetNullableOptimization([NotNull]ObjectPlanValueDescriptor descriptor)
		{
			if (descriptor == null)
			{
				throw new ArgumentNullException("descriptor");
			}
			if (!descriptor.IsBitNullable)
			{
				throw new ArgumentException("descriptor.IsBitNullable != true", "descriptor");
			}
			BitOptimization result;
			if (!NullableOptimizations.TryGetValue(descriptor.Metadata.Key, out result))
			{
				if (CurrentOptimizer == null || CurrentOptimizer.IsFull)
				{
					CurrentOptimizer = new BitOptimizer(HelperIndex++);
				}
				result = CurrentOptimizer.CreateNew();
				NullableOptimizations.Add(descriptor.Metadata.Key, result);
			}
			return result;
		}

		/// <summary>
		/// Internal class that actually calculates nullable and bool optimizations [separately].
		/// </summary>
		private sealed class BitOptimizer
		{
			/// <summary>
			/// One Int32 holds 32 flags; the 33rd request starts a new field.
			/// </summary>
			private const int FlagFieldSize = 32;
			private const string BoolFieldName = "BitOptimizedBoolField_";

			public BitOptimizer(int index)
			{
				Index = index;
				FlagField = new ObjectPlanFieldDescriptor(DescriptorKind.BitOptimization, BoolFieldName + Index)
				{
					TypeDescriptor = FieldTypeDescriptor.CreateFromTypeCode(TypeCode.Int32)
				};
			}

			private int Index { get; set; }

			private ObjectPlanFieldDescriptor FlagField { get; set; }

			private int FlagPosition { get; set; }

			public bool IsFull
			{
				get { return FlagPosition == FlagFieldSize; }
			}

			private int GetNewFlagIndex()
			{
				// Returns the mask and then advances; position 0 gives 1, position 31 gives
				// int.MinValue.
				return 1 << FlagPosition++;
			}

			public BitOptimization CreateNew()
			{
				var index = GetNewFlagIndex();
				return new BitOptimization(FlagField, index);
			}
		}
	}
}
