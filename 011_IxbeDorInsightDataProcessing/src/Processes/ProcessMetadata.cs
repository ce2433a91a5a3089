/*
 * Defines the metadata items that describe process data, and extension methods that read an item's
 * value out of a dictionary keyed by the item's Key. Properties such as the violator flag,
 * finished flag, creation and change times and current step each carry their own names. Attributes
 * are stored under names with a "__" prefix. The static constructor groups these items into
 * read-only collections: all known properties, all known attributes, and two subsets for
 * instance-level and step-level attributes, with Ordinal in both. The accessors throw on a null
 * item or dictionary.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	/// <summary>
	/// Passes the key as both of the first two base arguments, so an attribute carries one name
	/// where a ProcessPropertyItem is given two separate values.
	/// </summary>
	public sealed class ProcessAttributeItem : ProcessMetadataItem
	{
		public ProcessAttributeItem(string key, string dbname, MetadataType type)
			: base(key, key, dbname, type)
		{
		}

		public ProcessAttributeItem(string key, string dbname, ETypeKind kind, int? length = null, bool nullable = false)
			: base(key, key, dbname, kind, length, nullable)
		{
		}

		/// <summary>
		/// Calls that give only a kind and nullable, such as PreviousStep and PreviousTime below,
		/// bind to this overload, because C# prefers a candidate that needs no omitted optional
		/// argument.
		/// </summary>
		public ProcessAttributeItem(string key, string dbname, ETypeKind kind, bool nullable)
			: base(key, key, dbname, kind, nullable)
		{
		}
	}

	public static class ProcessMetadata
	{
		public const int InitialStepOrdinal = 0;

        public const string StepIndexDimensionId = "StepIndex";

        /// <summary>
        /// Length used for the FullPath and CollapsedPath columns, in place of
        /// StorageSchemaDefinition.MaxStringLength, which the other string attributes use.
        /// </summary>
        private const int MaxPathStringLength = 2000;

		/// <summary>
		/// Static property initializers run before this body in textual order, so every item
		/// referenced below already exists when the collections are built.
		/// </summary>
		static ProcessMetadata()
		{
			KnownProperties = new MetadataItemCollection<string, ProcessPropertyItem>
			{
				IsViolator,
				IsFinished,
				Created,
				Changed,
				Step,
			}.AsReadOnly();

			KnownAttributes = new MetadataItemCollection<string, ProcessAttributeItem>
			{
				StepName,
				Key,
				PreviousStep,
				Ordinal,
				IsReopened,
				PreviousTime,
				FullPath,
				CollapsedPath,
			}.AsReadOnly();

			InstanceAttributes = new MetadataItemCollection<string, ProcessAttributeItem>
			{
				Ordinal,
				IsReopened,
				FullPath,
				CollapsedPath,
			}.AsReadOnly();

			StepAttributes = new MetadataItemCollection<string, ProcessAttributeItem>
			{
				StepName,
				Key,
				PreviousStep,
				Ordinal,
				PreviousTime,
			}.AsReadOnly();
		}

		/// <summary>
		/// InstanceId is not placed in any of the collections built by the static constructor.
		/// </summary>
		public static ProcessAttributeItem InstanceId { get; } = new ProcessAttributeItem("InstanceId",
																						  "__ProcessInstanceId",
																						  ETypeKind.Guid);

		public static MetadataItemReadOnlyCollection<string, ProcessPropertyItem> KnownProperties { get; }

		public static ProcessPropertyItem IsViolator { get; } = new ProcessPropertyItem("Violator",
																						"IsViolator",
																						"Violator",
																						ETypeKind.Bool);

		public static ProcessPropertyItem IsFinished { get; } = new ProcessPropertyItem("IsFinished",
																						"IsFinished",
																						"IsFinished",
																						ETypeKind.Bool);

		public static ProcessPropertyItem Created { get; } = new ProcessPropertyItem("CreationTime",
																					 "Created",
																					 "CreationTime",
																					 ETypeKind.DateTime);

		public static ProcessPropertyItem Changed { get; } = new ProcessPropertyItem("LastModificationTime",
																					 "Changed",
																					 "LastModificationTime",
																					 ETypeKind.DateTime);

		public static ProcessPropertyItem Step { get; } = new ProcessPropertyItem("CurrentStep",
																				  "Step",
																				  "CurrentStep",
																				  ETypeKind.Int);

		public static MetadataItemReadOnlyCollection<string, ProcessAttributeItem> KnownAttributes { get; }

		public static MetadataItemReadOnlyCollection<string, ProcessAttributeItem> InstanceAttributes { get; }

		public static MetadataItemReadOnlyCollection<string, ProcessAttributeItem> StepAttributes { get; }

		public static ProcessAttributeItem StepName { get; } = new ProcessAttributeItem("StepName",
																						 "__StepName",
																						 ETypeKind.String,
																						 StorageSchemaDefinition.MaxStringLength);

		public static ProcessAttributeItem Key { get; } = new ProcessAttributeItem("Key",
																				   "__KeyField",
																				   ETypeKind.String,
																				   StorageSchemaDefinition.MaxStringLength, 
																				   nullable: true);

		public static ProcessAttributeItem PreviousStep { get; } = new ProcessAttributeItem("PreviousStep",
																							"__PreviousStep",
																							ETypeKind.Int,
																							nullable: true);

		public static ProcessAttributeItem Ordinal { get; } = new ProcessAttributeItem("Ordinal",
																					   "__Ordinal",
																					   ETypeKind.Int);

		public static ProcessAttributeItem IsReopened { get; } = new ProcessAttributeItem("IsReopened",
																						   "__IsReopened",
																						   ETypeKind.Bool);

		public static ProcessAttributeItem PreviousTime { get; } = new ProcessAttributeItem("PreviousTime",
																							"__PreviousTime",
																							ETypeKind.DateTime,
																							nullable: true);

		public static ProcessAttributeItem FullPath { get; } = new ProcessAttributeItem("FullPath",
																						"__FullPath",
																						ETypeKind.String,
																						MaxPathStringLength);

		public static ProcessAttributeItem CollapsedPath { get; } = new ProcessAttributeItem("CollapsedPath",
																							 "__CollapsedPath",
																							 ETypeKind.String,
																							 MaxPathStringLength);

		public static ObjectId OtherSwimlaneGroupObjectId = ObjectId.SwimlaneGroup(SwimlaneGroup.OtherGroupId, "Other");

		/// <summary>
		/// Returns an empty Optional when the key is absent; otherwise it casts the stored object.
		/// A value of another type throws InvalidCastException, and a stored null cast to a
		/// non-nullable value type throws NullReferenceException.
		/// </summary>
		private static Optional<TValue> GetOptional<TKey, TValue>(this MetadataItem<TKey> item, IDictionary<TKey, object> values)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			object value;

			return values.TryGetValue(item.Key, out value) ? Optional.Create((TValue)value) : default(Optional<TValue>);
		}

		/// <summary>
		/// The public wrappers expose the generic lookup only for string-keyed attribute and
		/// property items.
		/// </summary>
		public static Optional<TValue> GetOptional<TValue>(this ProcessAttributeItem item, IDictionary<string, object> values)
		{
			return GetOptional<string, TValue>(item, values);
		}

		public static Optional<TValue> GetOptional<TValue>(this ProcessPropertyItem item, IDictionary<string, object> values)
		{
			return GetOptional<string, TValue>(item, values);
		}

		/// <summary>
		/// Same casting rules as GetOptional, but there is no presence check, so handling of a
		/// missing key is left to GetValue.
		/// </summary>
		private static TValue Get<TKey, TValue>(this MetadataItem<TKey> item, IDictionary<TKey, object> values)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			return (TValue)values.GetValue(item.Key);
		}

		public static TValue Get<TValue>(this ProcessPropertyItem item, IDictionary<string, object> values)
		{
			return Get<string, TValue>(item, values);
		}

		public static TValue Get<TValue>(this ProcessAttributeItem item, IDictionary<string, object> values)
		{
			return Get<string, TValue>(item, values);
		}

		/// <summary>
		/// No cast is needed because the dictionary is already typed. Called without type arguments
		/// on an object-valued dictionary, inference can bind only this overload and returns
		/// object; the casting overloads need the type argument written out.
		/// </summary>
		public static TValue Get<TKey, TValue>(this MetadataItem<TKey> item, IDictionary<TKey, TValue> values)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			return values.GetValue(item.Key);
		}

		public static TValue GetOrDefault<TKey, TValue>(this MetadataItem<TKey> item, IDictionary<TKey, TValue> values, TValue @default = default(TValue))
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			return values.GetValueOrDefault(item.Key, @default);
		}
	}
}
