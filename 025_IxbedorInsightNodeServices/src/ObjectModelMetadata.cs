using System.Reflection;
using IxbeDor.Insight.DataProcessing;
using Ixbedor.Insight.Node.Model;

namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    /// Describes an object (dimension or metric) class of a model.
    /// </summary>
    internal abstract class ObjectModelMetadata : FieldModelMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectModelMetadata"/> class.
        /// </summary>
        protected ObjectModelMetadata(PropertyInfo property)
            : base(property)
        {
            // Every dimension or metric property must carry an object identifier attribute,
            // checked after the base constructor has already required the dimension and name
            // attributes.
            var objectIdAttribute = ModelMetadata.GetRequiredAttribute<ObjectIdAttribute>(property);

            // The identifier becomes this item's key in the object collection, so it must be set
            // during construction.
            this.ObjectId = ObjectIdAttribute.GetObjectId(objectIdAttribute);
        }

        /// <summary>
        /// Gets dimension or metric identifier.
        /// </summary>
        /// <value>
        /// Dimension or metric identifier.
        /// </value>
        public ObjectId ObjectId { get; private set; }

        /// <summary>
        /// Gets name of the field or column for the described dimension or metric in the tables of data warehouse DBMS.
        /// </summary>
        /// <value>
        /// Metric name.
        /// </value>
        public string DbName { get; private set; }
    }
}
