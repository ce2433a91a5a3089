/*
 * Describes one field of the generated model: its name, kind, type and flags. The first
 * constructor builds a field from only a kind and a name, as BitOptimizer does for its Int32 flag
 * field. The second copies the object id, metadata, row-time flag, metric and type from a value
 * descriptor. Both constructors end in SetupFields, which derives visibility, static and read-only
 * from DescriptorKind, so the kind must be assigned before that call.
 */
using System;
using System.Diagnostics;

using IxbeDor.Insight.DataProcessing;
using JetBrains.Annotations;

namespace Ixbedor.Insight.Node.ModelBuilder
{
    [DebuggerDisplay("{Name} : {DescriptorKind}")]
    public sealed class ObjectPlanFieldDescriptor
    {
		internal ObjectPlanFieldDescriptor(DescriptorKind descriptorKind, [NotNull]string name)
		{
			DescriptorKind = descriptorKind;
			Name = name;
			SetupFields();
		}

		internal ObjectPlanFieldDescriptor([NotNull]ObjectPlanValueDescriptor valueDescriptor, [NotNull]string name)
		{
			if (valueDescriptor == null)
			{
				throw new ArgumentNullException("valueDescriptor");
			}
			DescriptorKind = Node.ModelBuilder.DescriptorKind.Value;
			ObjectId = valueDescriptor.ObjectId;
			Metadata = valueDescriptor.Metadata;
			IsRowTime = valueDescriptor.IsRowTime;
			Metric = valueDescriptor.Metric;
			// The type is nullable only when the value is nullable and not bit-nullable;
			// IsNullable true with IsBitNullable true keeps a non-nullable type.
			TypeDescriptor = valueDescriptor.TypeDescriptor.WithNullable(valueDescriptor.IsNullable && !valueDescriptor.IsBitNullable);
			Name = name;
			SetupFields(valueDescriptor);
		}

		public string Name { get; set; }

		public ObjectId ObjectId { get; private set; }

		public DimensionMetadata Metadata { get; set; }

		public DescriptorKind DescriptorKind { get; set; }

		public bool IsRowTime { get; private set; }

		public MetricObjectMetadata Metric { get; private set; }

		public FieldTypeDescriptor TypeDescriptor { get; set; }

		public bool IsReadOnly { get; private set; }

		public bool IsVirtual { get; private set; }

		public bool IsStatic { get; private set; }

		public DescriptorVisibility Visibility { get; private set; }

		private void SetupFields(ObjectPlanValueDescriptor valueDescriptor = null)
		{
			// Private by default; only MetadataKey becomes public. A kind with no case keeps
			// non-static and non-read-only.
			Visibility = DescriptorVisibility.Private;
			switch (DescriptorKind)
			{
				case DescriptorKind.BitOptimization:
					IsReadOnly = false;
					IsStatic = false;
					break;
				case DescriptorKind.MetadataKey:
					IsStatic = true;
					Visibility = DescriptorVisibility.Public;
					break;
				case DescriptorKind.ObjectId:
					IsStatic = true;
					break;
				case DescriptorKind.ProcessPathCollection:
				case DescriptorKind.Value:
					// From the first constructor valueDescriptor is null, so such a field is
					// read-only; otherwise it is writable when bit-boolean or bit-nullable.
					IsReadOnly = valueDescriptor == null || (!valueDescriptor.IsBitBoolean && !valueDescriptor.IsBitNullable);
					break;
			}
		}
	}
}
