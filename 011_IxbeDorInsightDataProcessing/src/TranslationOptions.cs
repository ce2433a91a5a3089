using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using static IxbeDor.Insight.Common.Comparers;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Provides the context of translating field value ids to strings.
    /// </summary>
    public sealed class TranslationOptions : IEquatable<TranslationOptions>
    {
        /// <summary>
        /// Value-type cache key for Olap options. A new instance is built on every read of Key, so
        /// lookups depend on Equals and GetHashCode comparing all three parts rather than on
        /// reference identity.
        /// </summary>
        [DebuggerDisplay("{DimensionKey}:{PropertyName} -> {ObjectId}")]
        private sealed class OlapKey
        {
            public OlapKey(ObjectId objectId, string dimensionKey, string propertyName)
            {
                // DimensionKey must not be null because GetHashCode uses it without a guard.
                // PropertyName may be null: it hashes as 0 and is shown as "[Null]".
                // TranslationOptions never passes null for either, because its constructor maps
                // both to empty strings.
                if (dimensionKey is null)
                {
                    throw new ArgumentNullException(nameof(dimensionKey));
                }

                ObjectId = objectId;
                DimensionKey = dimensionKey;
                PropertyName = propertyName;
            }

            private ObjectId ObjectId { get; }

            private string DimensionKey { get; }

            private string PropertyName { get; }

            /// <summary>
            /// Returns a <see cref="System.String" /> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String" /> that represents this instance.
            /// </returns>
            public override string ToString() => string.Format("{0}_{1}_{2}", ObjectId.Name, DimensionKey, PropertyName ?? "[Null]");

            /// <summary>
            /// Returns a hash code value for this instance.
            /// </summary>
            /// <returns>
            /// A hash code value for this instance.
            /// </returns>
            public override int GetHashCode() => ObjectId.GetHashCode() ^ DimensionKey.GetHashCode() ^ (PropertyName?.GetHashCode() ?? 0);

            /// <summary>
            /// Determines whether the specified <see cref="object" />, is equal to the current <see cref="OlapKey" />.
            /// </summary>
            /// <param name="obj">The <see cref="object" /> to compare with the current <see cref="OlapKey" />.</param>
            /// <returns>
            ///   <see langword="true" /> if the specified <see cref="object" /> is equal to the current <see cref="OlapKey" />; otherwise, <see langword="false" />.
            /// </returns>
            public override bool Equals(object obj) => obj is OlapKey other && other.ObjectId == ObjectId && other.DimensionKey == DimensionKey && other.PropertyName == PropertyName;
        }

        /// <summary>
        /// Private, so instances come only from the factory methods below, and each of those checks
        /// the object type first. Null field and dimension names become empty strings, so null and
        /// "" compare equal and GetHashCode can hash them without a null check.
        /// </summary>
        private TranslationOptions(TranslationSource source, ObjectId objectId, string translationFieldName = null, string dimensionKey = null)
        {
            Source = source;
            ObjectId = objectId;
            FieldName = translationFieldName ?? string.Empty;
            DimensionKey = dimensionKey ?? string.Empty;
        }

        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public TranslationSource Source { get; }

        /// <summary>
        /// Gets the identifier of the object containing translation rules.
        /// </summary>
        public ObjectId ObjectId { get; }

        /// <summary>
        /// Gets the field name to be translated.
        /// </summary>
        public string FieldName { get; }

        /// <summary>
        /// Gets the OLAP dimension key.
        /// </summary>
        public string DimensionKey { get; }

        /// <summary>
        /// Gets the key in terms of caching: TranslationObjectId for <see cref="TranslationSource.TranslationTable"/> and <see cref="TranslationSource.SwimlaneGroups"/> with object identifier for others.
        /// </summary>
        public object Key
        {
            get
            {
                // For TranslationTable and SwimlaneGroups only ObjectId is used, so options that
                // differ only by field name share a key. Every InstanceFilter option shares the
                // single key InstanceFilter, whatever its ObjectId. Olap keys combine the object,
                // the dimension and the field.
                switch (Source)
                {
                    case TranslationSource.TranslationTable:
                    case TranslationSource.SwimlaneGroups:
                        return ObjectId;
                    case TranslationSource.InstanceFilter:
                        return TranslationSource.InstanceFilter;
                    case TranslationSource.Olap:
                        return new OlapKey(ObjectId, DimensionKey, FieldName);
                    default:
                        // Any other source value, including an undefined enum value, throws
                        // InvalidOperationException when Key is read.
                        throw UnsupportedSource(this);
                }
            }
        }

        /// <summary>
        /// Creates the exception for unsupported argument.
        /// </summary>
        /// <param name="value">The unsupported value.</param>
        /// <returns>The exception instance.</returns>
        public static Exception UnsupportedSource(TranslationOptions value)
        {
            // A null argument throws here instead of returning an exception for the caller to
            // throw.
            if (value is null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return UnsupportedSource(value.Source);
        }

        /// <summary>
        /// Creates the exception for unsupported argument.
        /// </summary>
        /// <param name="value">The unsupported value.</param>
        /// <returns>The exception instance.</returns>
        public static Exception UnsupportedSource(TranslationSource value) => new InvalidOperationException(string.Format("Unsupported {0}: {1} = {2: d}.", nameof(TranslationSource), value, value));

        /// <summary>
        /// Rejects an identifier of the wrong object type with ArgumentException. The message names
        /// both the required and the supplied type, and the exception reports parameterName.
        /// </summary>
        private static void VerifyObjectType(ObjectId objectId, ObjectType requiredObjectType, string parameterName)
        {
            if (objectId.ObjectType != requiredObjectType)
            {
                throw new ArgumentException(string.Format("{0} should be \"{1}\", but {2} specified.", nameof(ObjectType), requiredObjectType, objectId.ObjectType), parameterName);
            }
        }

        /// <summary>
        /// Creates the specified context of translating field value ids to strings.
        /// </summary>
        /// <param name="objectId">The identifier of the <see cref="ObjectType.TranslationTable"/> object.</param>
        /// <param name="field">The field name to be translated. Use <see langword="null"/> to translate whole row.</param>
        /// <returns>The instance based on provided parameters.</returns>
        public static TranslationOptions TranslationTable(ObjectId objectId, string field = null)
        {
            // A null field means the whole row. It is stored as an empty FieldName.
            VerifyObjectType(objectId, ObjectType.TranslationTable, nameof(objectId));
            return new TranslationOptions(TranslationSource.TranslationTable, objectId, field);
        }

        /// <summary>
        /// Creates the specified context of translating field value ids to strings.
        /// </summary>
        /// <param name="objectId">The identifier of the <see cref="ObjectType.TranslationTable"/> object.</param>
        /// <param name="field">The field name to be translated. Use <see langword="null"/> to translate whole row.</param>
        /// <returns>The instance based on provided parameters.</returns>
        public static TranslationOptions TranslationTableOrNull(ObjectId? objectId, string field = null) => objectId.HasValue ? TranslationTable(objectId.Value, field) : null;

        /// <summary>
        /// Creates the specified context of translating IQ swimlane group value ids to strings.
        /// </summary>
        /// <param name="objectId">The identifier of the <see cref="ObjectType.Process"/> object.</param>
        /// <returns>The instance based on provided parameters.</returns>
        public static TranslationOptions SwimlaneGroups(ObjectId objectId)
        {
            // Only a Process id is accepted. No field or dimension is kept.
            VerifyObjectType(objectId, ObjectType.Process, nameof(objectId));
            return new TranslationOptions(TranslationSource.SwimlaneGroups, objectId);
        }

        /// <summary>
        /// Creates the specified context of translating IQ predefined filter field value ids to strings.
        /// </summary>
        /// <param name="objectId">The identifier of the <see cref="ObjectType.ProcessFilterDefinition"/> object.</param>
        /// <returns>The instance based on provided parameters.</returns>
        public static TranslationOptions InstanceFilter(ObjectId objectId)
        {
            // Only a ProcessFilterDefinition id is accepted. This ObjectId plays no part in Key.
            VerifyObjectType(objectId, ObjectType.ProcessFilterDefinition, nameof(objectId));
            return new TranslationOptions(TranslationSource.InstanceFilter, objectId);
        }

        /// <summary>
        /// Creates the specified context of translating OLAP metric property value ids to strings.
        /// </summary>
        /// <param name="objectId">The identifier of the metric object.</param>
        /// <param name="propertyName">The property name to be translated.</param>
        /// <param name="dimensionKey">The dimension key to be translated.</param>
        /// <returns>The instance based on provided parameters.</returns>
        public static TranslationOptions OlapMetric(ObjectId objectId, string propertyName, string dimensionKey)
        {
            // propertyName is stored as FieldName, so it becomes the third OlapKey part and is the
            // text ToString prints before "at".
            VerifyObjectType(objectId, ObjectType.Metric, nameof(objectId));
            return new TranslationOptions(TranslationSource.Olap, objectId, propertyName, dimensionKey);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <see langword="true" /> if the specified object is equal to the current object; otherwise, <see langword="false" />.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as TranslationOptions);

        /// <summary>
        /// Returns a hash code value for this instance.
        /// </summary>
        /// <returns>
        /// A hash code value for this instance.
        /// </returns>
        public override int GetHashCode() => Source.GetHashCode() ^ Comparers.RotateRight(ObjectId.GetHashCode(), 1) ^ Comparers.RotateRight(FieldName.GetHashCode(), 2) ^ Comparers.RotateRight(DimensionKey.GetHashCode(), 3);

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Examples, where id is ObjectId's own text: a TranslationTable option with field Name
            // prints "Name at {id}". An Olap option with field "Sales Amount" prints "[Olap]
            // "Sales Amount" at {id}". An option with no field prints only the braced id.
            var builder = new StringBuilder();

            // TranslationTable is the only source printed without a bracketed label.
            if (Source != TranslationSource.TranslationTable)
            {
                builder.Append('[').Append(Source.ToString()).Append(']').Append(' ');
            }

            if (!string.IsNullOrEmpty(FieldName))
            {
                // Any character that is not a letter or digit triggers quotes, including a space,
                // an underscore or a hyphen, so order_id is printed as "order_id".
                bool quotes = FieldName.Any(ch => !char.IsLetterOrDigit(ch));
                if (quotes)
                {
                    builder.Append('"');
                }

                builder.Append(FieldName);
                if (quotes)
                {
                    builder.Append('"');
                }

                builder.Append(" at ");
            }

            return builder.Append("{").Append(ObjectId.ToString()).Append("}").ToString();
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        ///   <see langword="true" /> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <see langword="false" />.
        /// </returns>
        public bool Equals(TranslationOptions other) => other is not null && other.Source == Source && other.ObjectId == ObjectId && other.FieldName == FieldName && other.DimensionKey == DimensionKey;

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(TranslationOptions left, TranslationOptions right) => Equals(left, right);

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(TranslationOptions left, TranslationOptions right) => !(left == right);
    }
}
