/*
 * Read-only description of how an ObjectPlan maps onto a generated model. The constructor copies
 * the plan's identity, turns the field and property lists into read-only dictionaries keyed by
 * Name, and works out the row-time field and the positions of value properties. It also points
 * each nested descriptor back at this one through ContainingDescriptor. Absent nested descriptors
 * or linked processes become empty read-only collections rather than null. FullPathFields is the
 * only member with a public setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using JetBrains.Annotations;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	public sealed class ObjectPlanDescriptor
	{
		internal ObjectPlanDescriptor(string name, string dbName, [NotNull]ObjectPlan plan, [NotNull]IList<ObjectPlanFieldDescriptor> fields, [NotNull]IList<ObjectPlanPropertyDescriptor> properties, IList<ObjectPlanDescriptor> nestedDescriptors = null, ObjectPlanFieldsLink fullPathFields = null, IEnumerable<ObjectId> linkedProcesses = null)
		{
			if (plan == null)
			{
				throw new ArgumentNullException("plan");
			}
			if (fields == null)
			{
				throw new ArgumentNullException("fields");
			}
			if (properties == null)
			{
				throw new ArgumentNullException("properties");
			}

			Name = name;
			DbName = dbName;
			Plan = plan;
			PlanKey = plan.Key;
			SourceId = plan.SourceId;
			ObjectId = plan.ObjectId;
			// ToDictionary throws on duplicate names, so field names and property names must each
			// be unique.
			Fields = fields.ToDictionary(field => field.Name).AsReadOnly();
			Properties = properties.ToDictionary(property => property.Name).AsReadOnly();
			// Null when no field is row time; SingleOrDefault throws if more than one is.
			RowTime = fields.SingleOrDefault(item => item.IsRowTime);
			// Positions count only Value properties, in the order Properties enumerates them. For
			// example, A (Value), B (ObjectId), C (Value) gives A:0, C:1.
			IndexedValueProperties =
			Properties
				.Where(pair => pair.Value.DescriptorKind == DescriptorKind.Value)
				.Select((item, index) => Tuple.Create(item.Key, index))
				.ToDictionary(item => item.Item1, item => item.Item2)
				.AsReadOnly();

			NestedDescriptors = nestedDescriptors != null ? nestedDescriptors.AsReadOnly() : Sequence.EmptyReadOnlyList<ObjectPlanDescriptor>();
			// The back-pointer is set on the passed descriptors; one passed to two parents keeps
			// the last parent.
			foreach (var nested in NestedDescriptors)
			{
				nested.ContainingDescriptor = this;
			}

			FullPathFields = fullPathFields;

			// ToHashSet drops duplicate ids.
			LinkedProcesses = linkedProcesses != null ? linkedProcesses.ToHashSet().AsReadOnly() : Sequence.EmptyReadOnlyHashSet<ObjectId>();
		}

		public string Name { get; private set; }

		public string DbName { get; private set; }

		public string PlanKey { get; private set; }

		public SourceId SourceId { get; private set; }

		public ObjectId ObjectId { get; private set; }

		public ObjectPlan Plan { get; private set; }

		public IReadOnlyDictionary<string, ObjectPlanFieldDescriptor> Fields { get; private set; }

		public IReadOnlyDictionary<string, ObjectPlanPropertyDescriptor> Properties { get; private set; }

		public ObjectPlanFieldDescriptor RowTime { get; private set; }

		public IReadOnlyDictionary<string, int> IndexedValueProperties { get; private set; }

		public ObjectPlanDescriptor ContainingDescriptor { get; private set; }

		public IReadOnlyList<ObjectPlanDescriptor> NestedDescriptors { get; private set; }

		public ObjectPlanFieldsLink FullPathFields { get; set; }
		
		public ReadOnlyHashSet<ObjectId> LinkedProcesses { get; private set; }
	}
}
