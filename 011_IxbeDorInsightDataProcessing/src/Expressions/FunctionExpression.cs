using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    ///   Base class for functions applied to Insight object
    /// </summary>
    [KnownType(typeof(DatabaseFunctionExpression))]
    [KnownType(typeof(SpecialAggregationFunctionExpression))]
    [KnownType(typeof(DateDiffBusinessFunctionExpression))]
    [KnownType(typeof(DateAddBusinessFunctionExpression))]
    [KnownType(typeof(IsBusinessDateFunctionExpression))]
    [KnownType(typeof(RFunctionExpression))]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public abstract class FunctionExpression : ObjectExpression, IEquatable<FunctionExpression>
    {
        /// <summary>
        ///   Name of the function
        /// </summary>
        [DataMember(Name = "Name", IsRequired = true)]
        private string name;

        /// <summary>
        ///   Argument expressions
        /// </summary>
        [DataMember(Name = "Arguments", EmitDefaultValue = false)]
        private ItemCollection<ObjectExpression> arguments;

        /// <summary>
        ///   Constructor
        /// </summary>
        /// <param name="name">name of the function</param>
        /// <param name="arguments">function arguments</param>
        /// <param name="type">type of the returned value</param>
        protected FunctionExpression(string name, IEnumerable<ObjectExpression> arguments, MetadataType type)
            : base(type)
        {
            // An empty name throws ArgumentNullException, just like a null one. GetHashCode calls
            // Name.GetHashCode() without a check and relies on this guard.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            // Derived types pass their own name through here, so every function subtype shares
            // this validation.
            this.name = name;
            // A null argument list becomes an empty collection. A function with no arguments and
            // one built with null therefore compare equal.
            this.arguments = arguments?.ToItemCollection() ?? new ItemCollection<ObjectExpression>();
        }

        /// <summary>
        ///   Name of the function
        /// </summary>
        public string Name => name;

        /// <summary>
        ///   Argument expressions.
        /// </summary>
        /// <remarks>
        ///   There is no ability to copy this collection because there is no way to change its instance
        /// </remarks>
        public IReadOnlyList<ObjectExpression> Arguments => arguments;

        #region Equality

        /// <summary>
        ///   Gets the hash code to verify equality
        /// </summary>
        /// <returns>hash code to test for equality</returns>
        public override int GetHashCode()
        {
            // The unchecked block has no effect on XOR, which cannot overflow. Arguments are left
            // out of the hash and compared only in Equals, so functions with the same name and
            // type share a bucket.
            unchecked
            {
                // Equal instances always have the same name, so hashing on the name alone keeps
                // the hash consistent with Equals.
                return base.GetHashCode() ^ Name.GetHashCode();
            }
        }

        /// <summary>
        ///   Checks whether another <see cref="FunctionExpression" /> instance is equal to this instance.
        /// </summary>
        /// <param name="other">another <see cref="FunctionExpression" /></param>
        /// <returns>true if another <see cref="FunctionExpression" /> instance is equal to this instance, false otherwise</returns>
        public virtual bool Equals(FunctionExpression other) => other != null && base.Equals(other) &&
                                                                other.Name == Name &&
                                                                OredredEqualityComparer.Equals(
                                                                    other.Arguments, Arguments);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="obj">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public override bool Equals(object obj) => Equals(obj as FunctionExpression);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="other">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public sealed override bool Equals(ObjectExpression other) => Equals(other as FunctionExpression);

        #endregion
    }
}
