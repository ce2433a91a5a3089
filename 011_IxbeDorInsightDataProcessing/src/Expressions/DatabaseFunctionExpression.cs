using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    ///   Database function - some function that is calculated by database engine and is database specific.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class DatabaseFunctionExpression : FunctionExpression, IEquatable<DatabaseFunctionExpression>
    {
        /// <summary>
        /// The constructor is internal, so instances come only from factory code in this assembly.
        /// Name, arguments and type are all checked and stored by the FunctionExpression base, so a
        /// null or empty name throws there and null arguments become an empty list.
        /// </summary>
        internal DatabaseFunctionExpression(string name, IEnumerable<ObjectExpression> arguments, MetadataType type)
            : base(name, arguments, type) { }

        /// <summary>
        ///   Makes deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public DatabaseFunctionExpression Clone() => new(Name, Arguments, Type);

        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.DatabaseFunction;

        /// <summary>
        ///   Makes deep copy of the expression (non-public version to support CloneCore)
        /// </summary>
        /// <returns>deep copy of the expression (non-public version to support CloneCore)</returns>
        protected override ObjectExpression CloneCore() => Clone();

        /// <summary>
        ///   Accepts non-contextual visitor
        /// </summary>
        /// <param name="visitor">non-contextual visitor</param>
        /// <typeparam name="TResult">return type of visitor</typeparam>
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitDatabaseFunction(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitDatabaseFunction(this, context);

        /// <summary>
        ///   Checks of another <see cref="DatabaseFunctionExpression" /> is equal to this instance
        /// </summary>
        /// <param name="other">another <see cref="DatabaseFunctionExpression" /> </param>
        /// <returns>true if another <see cref="DatabaseFunctionExpression" /> is equal to this instance, false otherwise</returns>
        public bool Equals(DatabaseFunctionExpression other) => base.Equals(other);
    }
}
