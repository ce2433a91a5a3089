/*
 * Builds type and member names for a generated model from plan keys, object ids and value
 * descriptors. Each instance method cleans the source text with NameHelper, shapes it with a
 * format or a case rule, and then passes it through this object's single NameGenerator with false
 * as the second argument. The static GetName(descriptor, kind) sets the shape of value names: a
 * lower first letter for parameters, an upper first letter for properties, and "<marker>key" for
 * fields. GetConstructorPropertyName returns that parameter shape without passing it through
 * NameGenerator.
 */
using System;

using IxbeDor.Insight.DataProcessing;
using JetBrains.Annotations;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	internal class NodeModelNameGenerator
	{
		private const string FieldNameFormat = "<{0}>{1}";

		private const string PropertyNameFormat = "{0}{1}";

		private const string TranslationIdMarker = "Id";

		private const string TranslationNameMarker = "Name";

		private const string MetadataKeySuffix = "MetadataKey";

		private const string ProcessAttributePrefix = "Attribute";

		private const string ProcessPropertyPrefix = "Property";

		private const string ProcessFullPathPrefix = "FullPath";

		/// <summary>
		/// Type.Name gives the simple name without namespace, used by both ObjectId name formats.
		/// </summary>
		private static readonly string ObjectIdTypeName = typeof(IxbeDor.Insight.DataProcessing.ObjectId).Name;

		public NodeModelNameGenerator()
		{
			NameGenerator = new NameGenerator();
		}

		/// <summary>
		/// Every name-producing instance method goes through this one instance.
		/// </summary>
		private NameGenerator NameGenerator { get; set; }

		private enum NameKind
		{
			Parameter,

			Field,

			Property,
		}

		public string GetName(string name)
		{
			return NameGenerator.GetName(name, false);
		}

		public string GetPlanTypeName([NotNull]ObjectPlan plan)
		{
			if (plan == null)
			{
				throw new ArgumentNullException("plan");
			}
			string replacedName = NameHelper.MakeString(NameHelper.PrepareName(plan.Key));
			return NameGenerator.GetName(replacedName, false);
		}

		public string GetObjectIdFieldName([NotNull]ObjectId objectId)
		{
			// ObjectType is formatted by its enum name. For example, Process with Name "Run Log"
			// gives "<ObjectId:Process>RunLog".
			string typeName = string.Format("{0}:{1}", ObjectIdTypeName, objectId.ObjectType);
			string replacedName = NameHelper.MakeString(NameHelper.PrepareName(objectId.Name));
			string templateName = string.Format(FieldNameFormat, typeName, replacedName);
			return NameGenerator.GetName(templateName, false);
		}

		public string GetObjectIdPropertyName([NotNull]ObjectId objectId)
		{
			string replacedName = NameHelper.MakeString(NameHelper.PrepareName(objectId.Name));
			// Name "Run Log" gives "RunLogObjectId" before NameGenerator.
			string templateName = string.Format(PropertyNameFormat, replacedName, ObjectIdTypeName);
			return NameGenerator.GetName(templateName, false);
		}

		public string GetValueFieldName([NotNull]ObjectPlanValueDescriptor value)
		{
			string generatedName = GetName(value, NameKind.Field);
			generatedName = NameGenerator.GetName(generatedName, false);
			return generatedName;
		}

		public string GetValuePropertyName([NotNull]ObjectPlanValueDescriptor descriptor)
		{
			string generatedName = GetName(descriptor, NameKind.Property);
			generatedName = NameGenerator.GetName(generatedName, false);
			return generatedName;
		}

		public string GetValueConstructorParameterName([NotNull]ObjectPlanValueDescriptor descriptor)
		{
			string generatedName = GetName(descriptor, NameKind.Parameter);
			generatedName = NameGenerator.GetName(generatedName, false);
			return generatedName;
		}

		public string GetMetadataKeyFieldName([NotNull]ObjectPlanValueDescriptor descriptor)
		{
			// Key "run count" gives "RunCount" plus the suffix, so "RunCountMetadataKey".
			string generatedName = GetName(descriptor, NameKind.Property) + MetadataKeySuffix;
			generatedName = NameGenerator.GetName(generatedName, false);
			return generatedName;
		}

		public static string GetConstructorPropertyName([NotNull]ObjectPlanValueDescriptor value)
		{
			return GetName(value, NameKind.Parameter);
		}

		private static string GetName([NotNull]ObjectPlanValueDescriptor field, NameKind kind)
		{
			if (field == null)
			{
				throw new ArgumentNullException("field");
			}
			// Metadata.Key is assumed non-null; the cleaned sequence is lazy and is enumerated by
			// whichever MakeString the chosen branch calls.
			var preparedName = NameHelper.PrepareName(field.Metadata.Key);
			switch (kind)
			{
				case NameKind.Parameter:
					return NameHelper.MakeString(NameHelper.FirstLower(preparedName));
				case NameKind.Field:
					string dictioKey;
					switch (field.ObjectId.ObjectType)
					{
						case ObjectType.TranslationTable:
							// The raw key is compared, spaces included, so "Item Id" gives
							// "<Id>ItemId".
							if (field.Metadata.Key == "Item Id")
							{
								dictioKey = TranslationIdMarker;
							}
							else if (field.Metadata.Key == TranslationNameMarker)
							{
								dictioKey = TranslationNameMarker;
							}
							else
							{
								// Any other translation key uses the Kind enum name, e.g.
								// Dimension with key "Region" gives "<Dimension>Region".
								dictioKey = field.Metadata.Kind.ToString();
							}
							break;
						case ObjectType.Process:
							// Key "Run Count" gives "<Attribute>RunCount" or "<Property>RunCount".
							dictioKey = field.IsProcessAttribute ? ProcessAttributePrefix : ProcessPropertyPrefix;
							break;
						default:
							dictioKey = field.Metadata.Kind.ToString();
							break;
					}
					return string.Format(FieldNameFormat, dictioKey, NameHelper.MakeString(preparedName));
				case NameKind.Property:
					return NameHelper.MakeString(NameHelper.FirstUpper(preparedName));
				default:
					throw new ArgumentOutOfRangeException("kind", kind, string.Empty);
			}
		}
	}
}
