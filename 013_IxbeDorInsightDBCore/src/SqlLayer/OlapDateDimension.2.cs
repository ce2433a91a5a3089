namespace IxbeDor.Insight.DBCore.SQLLayer
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// A base class for all olap date dimensions
    /// </summary>
    public abstract class OlapDateDimension : OlapDimension
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OlapDateDimension"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="hierarchy">The hierarchy.</param>
        /// <param name="serialNumber">The serial number.</param>
        protected OlapDateDimension(string name, string hierarchy, int serialNumber)
            : base(name, hierarchy, serialNumber)
        {
        }

        /// <summary>
        /// Accepts a usual relationnal globals visitor that does not support context objects for the visiting pattern.
        /// </summary>
        /// <param name="visitor">The visitor object to accept.</param>
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            // A null visitor is rejected with ArgumentNullException, instead of failing with
            // NullReferenceException on the call below.
            if (visitor == null)
            {
                // ReSharper disable NotResolvedInText
                throw new ArgumentNullException("visitor");
                // ReSharper restore NotResolvedInText
            }

            // Double dispatch: this selects the visitor's date-dimension overload, so visitors can
            // handle date dimensions apart from other dimensions. Subclasses inherit this routing
            // unless they override it.
            visitor.VisitOlapDateDimensionValue(this);
        }

        /// <summary>
        /// Accepts a relational globals visitor specialized in a return type.
        /// </summary>
        /// <typeparam name="TContext">Defines the return type.</typeparam>
        /// <param name="visitor">The visitor object to accept.</param>
        /// <param name="context">The context passed to the visitor.</param>
        /// <returns>
        /// The result of the visiting procedure.
        /// </returns>
        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                // ReSharper disable NotResolvedInText
                throw new ArgumentNullException("visitor");
                // ReSharper restore NotResolvedInText
            }

            // The context is passed in and the visitor's result is returned unchanged. Nothing is
            // added at this level.
            return visitor.VisitOlapDateDimensionValue(this, context);
        }
    }
}
