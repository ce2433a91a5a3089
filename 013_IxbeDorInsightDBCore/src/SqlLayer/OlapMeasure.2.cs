/*
 * A measure of an OLAP cube, treated as a dimension whose hierarchy is its own name and whose axis
 * number is fixed at 1. It renders as the bracketed name and dispatches visitors to
 * VisitOlapMeasureValue.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Измерение, представляющее меру OLAP-системы.
    /// </summary>
    public sealed class OlapMeasure : OlapDimension
    {
        /// <summary>
        /// Passing the name twice means the base check rejects a null or empty name for both the
        /// name and the hierarchy.
        /// </summary>
        public OlapMeasure(string name)
            : base(name, name, 1)
        {
        }

        protected override string GetMdx(QueryEnvironment environment)
        {
            return FormatName(Name);
        }

        #region Explicit implementation of ISqlLayerVisitable interface

        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.VisitOlapMeasureValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            return visitor.VisitOlapMeasureValue(this, context);
        }

        #endregion Explicit implementation of ISqlLayerVisitable interface
    }
}
