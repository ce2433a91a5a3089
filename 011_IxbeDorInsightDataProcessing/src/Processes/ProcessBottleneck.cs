/*
 * Describes a process bottleneck as an optional object id plus a list of filter conditions and an
 * optional query series, exposed as a serializable data contract with a shared equality comparer.
 */
namespace IxbeDor.Insight.DataProcessing.Processes
{
    #region Usings

    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Runtime.Serialization;
    using Common;
    using DataDefs;
    using DataProcessing;

    #endregion

    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class ProcessBottleneck
    {
        #region Constructors

        public ProcessBottleneck(ObjectId? objectId, params FilterValue[] conditions)
            : this(objectId, conditions.AsEnumerable())
        {
        }

        /// <summary>
        /// The collection initializer puts the given conditions into a new ItemCollection held by
        /// this instance.
        /// </summary>
        public ProcessBottleneck(ObjectId? objectId, IEnumerable<FilterValue> conditions)
        {
            ObjectId = objectId;
            Conditions = new ItemCollection<FilterValue> { conditions };
        }

        public ProcessBottleneck(ObjectId? objectId, IEnumerable<FilterValue> conditions, QuerySeries series)
            : this(objectId, conditions)
        {
            Series = series;
        }

        #endregion

        #region Static Constructors

        /// <summary>
        /// Runs once for the type. Two bottlenecks compare equal when their object ids match and
        /// their conditions match item by item in order. Series plays no part in equality.
        /// </summary>
        static ProcessBottleneck()
        {
            var builder = new ComparerBuilder<ProcessBottleneck>();

            builder
                .AddEquality(item => item.ObjectId)
                .AddEqualityOrdered(item => item.Conditions);

            EqualityComparer = builder.ToEqualityComparer();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// EmitDefaultValue false leaves null members out of the serialized form. The private
        /// setters limit assignment to the constructors and deserialization.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ObjectId? ObjectId
        {
            get;
            private set;
        }

        [DataMember(EmitDefaultValue = false)]
        public ItemCollection<FilterValue> Conditions
        {
            get;
            private set;
        }

        // Series of the bottleneck's metric, as the request built it; null when not given.
        [DataMember(EmitDefaultValue = false)]
        public QuerySeries Series
        {
            get;
            private set;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The copy gets its own Conditions collection built from the current items and shares the
        /// same Series object.
        /// </summary>
        public ProcessBottleneck Clone()
        {
            return new ProcessBottleneck(ObjectId, Conditions, Series);
        }

        /// <summary>
        /// Unlike ToString, this logs the object id as is rather than by its name. Neither form
        /// includes Series.
        /// </summary>
        public string ToLogString()
        {
            var builder = new LogBuilder();
            builder.Value("ObjectId", ObjectId);
            builder.Collection("Conditions", Conditions);

            return builder.ToString();
        }

        public override string ToString()
        {
            var builder = new LogBuilder();
            builder.Value<ObjectId?>("ObjectId", ObjectId, item => item.Value.Name);
            builder.Collection("Conditions", Conditions);

            return builder.ToString();
        }

        #endregion

        #region Public Static Properties

        public static EqualityComparer<ProcessBottleneck> EqualityComparer { get; private set; }

        #endregion
    }
}
