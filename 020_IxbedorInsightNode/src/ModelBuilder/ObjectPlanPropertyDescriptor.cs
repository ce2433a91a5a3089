using System;

using IxbeDor.Insight.DataProcessing;
using JetBrains.Annotations;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	/// <summary>
	/// Describes a generated property and how it maps to its backing field and any bit flags.
	/// </summary>
	public sealed class ObjectPlanPropertyDescriptor
	{
		/// <summary>
		/// Name is not checked for null here, but the containing descriptor keys properties by
		/// name.
		/// </summary>
		internal ObjectPlanPropertyDescriptor(DescriptorKind descrtiptorKind, [NotNull]string name, [NotNull]FieldTypeDescriptor typeDescriptor, bool isBitBoolean = false, bool isBitNullable = false)
		{
			if (typeDescriptor == null)
			{
				throw new ArgumentNullException("typeDescriptor");
			}
			DescriptorKind = descrtiptorKind;
			Name = name;
			TypeDescriptor = typeDescriptor;
			IsBitBoolean = isBitBoolean;
			IsBitNullable = isBitNullable;
			SetupFields();
		}

		public string Name { get; private set; }

		public DescriptorKind DescriptorKind { get; private set; }

		public FieldTypeDescriptor TypeDescriptor { get; set; }

		public ObjectPlanFieldDescriptor FieldDescriptor { get; set; }

		/// <summary>
		/// Gets whether descriptor is read-only. Not valid for <see cref="DescriptorKind.MetadataKey"/> and <see cref="DescriptorKind.ObjectId"/>.
		/// </summary>
		public bool IsReadOnly { get; private set; }

		/// <summary>
		/// Gets whether property is virtual.
		/// </summary>
		public bool IsVirtual { get; private set; }

		/// <summary>
		/// Gets whether property is static.
		/// </summary>
		public bool IsStatic { get; private set; }

		public bool IsRowTime { get; set; }

		public bool IsBitBoolean { get; set; }

		public bool IsBitNullable { get; set; }

		/// <summary>
		/// Gets the dimension information of this property.
		/// </summary>
		public DimensionMetadata Metadata { get; set; }

		/// <summary>
		/// Gets the <see cref="DimensionPlan"/> for this property if any.
		/// </summary>
		public DimensionPlan DimensionPlan { get; set; }

		public MetricObjectMetadata Metric { get; set; }

		public ObjectId ObjectId { get; set; }
		
		/// <summary>
		/// Gets the index of bit field if boolean bit optimization is performed.
		/// </summary>
		public int BitBooleanIndex { get; set; }

		/// <summary>
		/// Gets the index of nullable bit field if bit optimization is performed.
		/// </summary>
		public int BitNullableIndex { get; set; }

		/// <summary>
		/// Gets the <see cref="ObjectPlanFieldDescriptor"/> used to indicate that IsNull condition of field.
		/// </summary>
		public ObjectPlanFieldDescriptor BitNullableField { get; set; }

		/// <summary>
		/// Gets the name of constructor property for complex descriptor.
		/// </summary>
		public string ConstructorParameterName { get; set; }

		/// <summary>
		/// Kinds not listed keep the defaults: read-only, not virtual and not static.
		/// </summary>
		private void SetupFields()
		{
			IsReadOnly = true;
			IsVirtual = false;
			switch (DescriptorKind)
			{
				case DescriptorKind.BitOptimization:
					IsStatic = false;
					break;
				case DescriptorKind.MetadataKey:
				case DescriptorKind.ObjectId:
					IsStatic = true;
					break;
				case DescriptorKind.ProcessStepCollection:
					IsStatic = false;
					// Process step collections need a setter so they can be filled after
					// construction.
					IsReadOnly = false;
					break;
				case DescriptorKind.ProcessPathCollection:
				case DescriptorKind.Value:
					IsStatic = false;
					// A property backed by bit flags needs a setter to write its bits; any other
					// value is read-only.
					IsReadOnly = !IsBitNullable && !IsBitBoolean;
					break;
			}
		}
	}
}
