using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using IxbeDor.Insight.DataProcessing;
using Ixbedor.Insight.Node.Model;

namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    /// Describes a field or property of a model class.
    /// </summary>
    [DebuggerDisplay("Name={PropertyInfo.Name}, Key={Metadata.Key}, Type={Metadata.Type.ToString()}")]
    internal class FieldModelMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FieldModelMetadata"/> class.
        /// </summary>
        public FieldModelMetadata(PropertyInfo property)
        {
            // A null property is rejected before any attribute lookup, so a missing argument is
            // reported as such rather than as a failure inside reflection.
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            this.PropertyInfo = property;

            // The dimension attribute is required; a property without it cannot be described, and
            // its type kind, length and nullability become the field's type.
            var dimAttribute = ModelMetadata.GetRequiredAttribute<DimensionAttribute>(property);

            var type = new MetadataType(dimAttribute.TypeKind, dimAttribute.Length, dimAttribute.IsNullable);

            var dbNameAttribute = ModelMetadata.GetRequiredAttribute<DbNameAttribute>(property);

            // Each process-property attribute yields one reference to a dimension object and its
            // property key; this sequence is lazy, so it is evaluated only when the metadata reads
            // it.
            var ptAttributes = property.GetCustomAttributes<DimensionProcessPropertyAttribute>()
                .Select(attribute => new { attribute, objectId = new ObjectId(attribute.ObjectId, attribute.ObjectName, ObjectType.Process) })
                .Select(x => new ObjectReference(x.objectId, x.attribute.PropertyKey));


            // filling metainformation
            this.Index = dimAttribute.Index;

            // The translation table and filter are optional; each reference exists only when both
            // its identifier and its name are set.
            var translationMetaRef = MakeMetaRef(dimAttribute.TranslationTableId, dimAttribute.TranslationTableName);
            var filterMetaRef = MakeMetaRef(dimAttribute.FilterId, dimAttribute.FilterName);

            this.Metadata = new DimensionMetadata(dimAttribute.Key, dimAttribute.Name, dbNameAttribute.Value, type, dimAttribute.Kind, translationMetaRef, filterMetaRef, ptAttributes, dimAttribute.IsKey, dimAttribute.IsEditable);

            var optimizationAttribute = property.GetCustomAttribute<DimensionOptimizationAttribute>(true);
            // Optimization reads the nullability from the built metadata, so it must follow the
            // metadata assignment; a non-nullable field is planned as required, and no attribute
            // gives the empty plan.
            this.Optimization = optimizationAttribute != null ? new DimensionOptimizationPlan(!this.Metadata.Type.IsNullable, optimizationAttribute.TypeCode, optimizationAttribute.DictionarySize, optimizationAttribute.IsAsciiString) : DimensionOptimizationPlan.Empty;
        }

        private static MetadataReference MakeMetaRef(string id, string name)
        {
            // Null means no reference; a non-empty identifier that is not a valid GUID makes the
            // Guid constructor throw.
            return string.IsNullOrEmpty(id) || string.IsNullOrEmpty(name) ? null : new MetadataReference(new Guid(id), name);
        }

        /// <summary>
        /// Gets <see cref="PropertyInfo"/> object for the described field or property.
        /// </summary>
        /// <value>
        /// Full metainformation object.
        /// </value>
        public PropertyInfo PropertyInfo { get; private set; }

        /// <summary>
        /// Gets index of the field of column of the data table.
        /// </summary>
        /// <value>
        /// Index of the field.
        /// </value>
        public int Index { get; private set; }

        /// <summary>
        /// Gets dimension metainformation for the described field or property.
        /// </summary>
        /// <value>
        /// Metainformation object.
        /// </value>
        public DimensionMetadata Metadata { get; private set; }

        /// <summary>
        /// Gets optimization plan for the described field or property.
        /// </summary>
        /// <value>
        /// Optimization plan.
        /// </value>
        public DimensionOptimizationPlan Optimization { get; private set; }
    }
}
