using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Process filter expression base class
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [KnownType(typeof(ProcessFilterMissingStepsExpression))]
    [KnownType(typeof(ProcessFilterStepRepetitionExpression))]
    [KnownType(typeof(ProcessFilterTransitionBetweenStepsExpression))]
    [KnownType(typeof(ProcessFilterPatternExpression))]
    [KnownType(typeof(SwimlaneGroupsExpression))]
    [KnownType(typeof(InstanceFilterExpression))]
    public abstract class ProcessFilterExpression : ObjectExpression, IEquatable<ProcessFilterExpression>
    {
        /// <summary>
        ///   ProcessId specifying the process which is the subject of filtering
        /// </summary>
        [DataMember(Name = "ProcessId", IsRequired = true)]
        private readonly ObjectId processId;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="processId">process identifier</param>
        /// <param name="type">expression value type</param>
        protected ProcessFilterExpression(ObjectId processId, MetadataType type)
            :base(type) => this.processId = processId;

        /// <summary>
        ///   ProcessId specifying the process which is the subject of filtering
        /// </summary>
        public ObjectId ProcessId => processId;

        #region Equality

        /// <summary>
        ///   Gets the hash code to verify equality
        /// </summary>
        /// <returns>hash code to test for equality</returns>
        public override int GetHashCode() => base.GetHashCode() ^ ProcessId.GetHashCode();

        /// <summary>
        ///   Checks whether another <see cref="ProcessFilterExpression" /> instance is equal to this instance.
        /// </summary>
        /// <param name="other">another <see cref="ProcessFilterExpression" /></param>
        /// <returns>true if another <see cref="ProcessFilterExpression" /> instance is equal to this instance, false otherwise</returns>
        public virtual bool Equals(ProcessFilterExpression other)
            => other != null && base.Equals(other) && other.ProcessId == ProcessId;

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="obj">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public override bool Equals(object obj) => Equals(obj as ProcessFilterExpression);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="other">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public sealed override bool Equals(ObjectExpression other) => Equals(other as ProcessFilterExpression);
        #endregion
    }

    /// <summary>
    ///   Filters instances that are missing specified steps
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class ProcessFilterMissingStepsExpression : ProcessFilterExpression, IEquatable<ProcessFilterMissingStepsExpression>
    {
        /// <summary>
        ///   Missing steps in the process
        /// </summary>
        [DataMember(Name = "Steps")]
        private readonly ItemCollection<ObjectExpression> steps;

        /// <summary>
        /// The result type is always Bool. A null steps list becomes empty, and step order is
        /// ignored in both the hash and equality, so {A, B} equals {B, A}. Duplicates are handled
        /// by the unordered comparer.
        /// </summary>
        internal ProcessFilterMissingStepsExpression(ObjectId processId, IEnumerable<ObjectExpression> steps)
            :base(processId, MetadataType.Bool) =>
            this.steps = steps?.ToItemCollection() ?? new ItemCollection<ObjectExpression>();

        /// <summary>
        /// Missing steps in the process
        /// </summary>
        /// <remarks>
        ///  There is no ability to copy this collection because there is no way to change its instance
        /// </remarks>
        public IReadOnlyList<ObjectExpression> Steps => steps;

        /// <summary>
        ///   Makes deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public ProcessFilterMissingStepsExpression Clone()
            => new(ProcessId, Steps.Select(item => item.Clone()));

        #region Equality

        /// <summary>
        ///   Gets the hash code to verify equality
        /// </summary>
        /// <returns>hash code to test for equality</returns>
        public override int GetHashCode() => base.GetHashCode() ^ UnoredredEqualityComparer.GetHashCode(Steps);

        /// <summary>
        ///   Checks whether another <see cref="ProcessFilterMissingStepsExpression" /> instance is equal to this instance.
        /// </summary>
        /// <param name="other">another <see cref="ProcessFilterMissingStepsExpression" /></param>
        /// <returns>true if another <see cref="ProcessFilterMissingStepsExpression" /> instance is equal to this instance, false otherwise</returns>
        public bool Equals(ProcessFilterMissingStepsExpression other) =>
            other != null && base.Equals(other) && UnoredredEqualityComparer.Equals(other.Steps, Steps);

        #endregion

        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.ProcessFilterMissingSteps;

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
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitProcessFilterMissingSteps(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitProcessFilterMissingSteps(this, context);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="obj">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public override bool Equals(object obj) => Equals(obj as ProcessFilterMissingStepsExpression);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="other">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public sealed override bool Equals(ProcessFilterExpression other) => Equals(other as ProcessFilterMissingStepsExpression);
    }

    /// <summary>
    ///   Filters instances in which a step is repeated
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class ProcessFilterStepRepetitionExpression : ProcessFilterExpression, IEquatable<ProcessFilterStepRepetitionExpression>
    {
        /// <summary>
        ///   Step that is repeated
        /// </summary>
        [DataMember(Name = "Step", IsRequired = true)]
        private readonly ObjectExpression step;

        /// <summary>
        ///   Allowed count of repetitions
        /// </summary>
        [DataMember(Name = "Count", IsRequired = true)]
        private readonly ObjectExpression count;

        /// <summary>
        /// The step and count are both required. The hash and Equals dereference them directly, and
        /// the count is an expression, not a literal number.
        /// </summary>
        internal ProcessFilterStepRepetitionExpression(ObjectId processId, ObjectExpression step, ObjectExpression count)
            :base(processId, MetadataType.Bool)
        {
            // A null step throws before anything is assigned, so a half-built instance is never
            // stored.
            if (step == null)
                throw new ArgumentNullException(nameof(step));
            // The count is checked separately so that the exception names the argument that was
            // missing.
            if (count == null)
                throw new ArgumentNullException(nameof(count));
            // The operands are stored by reference. Only Clone creates deep copies.
            this.step = step;
            this.count = count;
        }

        /// <summary>
        /// Step that is repeated
        /// </summary>
        public ObjectExpression Step => step;

        /// <summary>
        ///   Allowed count of repetitions
        /// </summary>
        public ObjectExpression Count => count;

        /// <summary>
        ///   Makes deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public ProcessFilterStepRepetitionExpression Clone() => new(ProcessId, Step.Clone(), Count.Clone());

        #region Equality

        /// <summary>
        ///   Gets the hash code to verify equality
        /// </summary>
        /// <returns>hash code to test for equality</returns>
        public override int GetHashCode() => unchecked(base.GetHashCode() ^ Step.GetHashCode() ^ Count.GetHashCode());

        /// <summary>
        ///   Checks whether another <see cref="ProcessFilterStepRepetitionExpression" /> instance is equal to this instance.
        /// </summary>
        /// <param name="other">another <see cref="ProcessFilterStepRepetitionExpression" /></param>
        /// <returns>
        ///   true if another <see cref="ProcessFilterStepRepetitionExpression" /> instance is equal to this instance,
        ///   false otherwise
        /// </returns>
        public bool Equals(ProcessFilterStepRepetitionExpression other) =>
            other != null && base.Equals(other) && other.Step == Step && other.Count == Count;

        #endregion
        
        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.ProcessFilterStepRepetition;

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
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitProcessFilterStepRepetition(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitProcessFilterStepRepetition(this, context);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="obj">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public override bool Equals(object obj) => Equals(obj as ProcessFilterStepRepetitionExpression);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="other">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public sealed override bool Equals(ProcessFilterExpression other) => Equals(other as ProcessFilterStepRepetitionExpression);
    }

    /// <summary>
    ///   Filters instances by the transition between two steps
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class ProcessFilterTransitionBetweenStepsExpression : ProcessFilterExpression, IEquatable<ProcessFilterTransitionBetweenStepsExpression>
    {
        /// <summary>
        ///   Step which starts transition
        /// </summary>
        [DataMember(Name = "From", IsRequired = true)]
        private readonly ObjectExpression from;

        /// <summary>
        ///   Step which ends transition
        /// </summary>
        [DataMember(Name = "To", IsRequired = true)]
        private readonly ObjectExpression to;

        /// <summary>
        ///   Frequency of transition interval
        /// </summary>
        [DataMember(Name = "IntervalFrequency", IsRequired = true)]
        private readonly ObjectExpression intervalFrequency;

        /// <summary>
        ///   Length of transition interval
        /// </summary>
        [DataMember(Name = "IntervalLength", IsRequired = true)]
        private readonly ObjectExpression intervalLength;

        /// <summary>
        ///   Specifies whether to use at most calculation
        /// </summary>
        [DataMember(Name = "UseAtMostCalculation")]
        private readonly bool useAtMostCalculation;

        /// <summary>
        /// The result type is always Bool. From and to are directed, so swapping them gives a
        /// different, unequal filter. UseAtMostCalculation defaults to false and is included in
        /// both the hash and equality.
        /// </summary>
        internal ProcessFilterTransitionBetweenStepsExpression(ObjectId processId, ObjectExpression from, ObjectExpression to, ObjectExpression intervalFrequency, ObjectExpression intervalLength, bool useAtMostCalculation = false)
            :base(processId, MetadataType.Bool)
        {
            // All four expression operands are required, because Clone, GetHashCode and Equals
            // dereference each one directly.
            if (from == null)
                throw new ArgumentNullException(nameof(from));
            // The To step is checked after From, so when both are null the exception reports From.
            if (to == null)
                throw new ArgumentNullException(nameof(to));
            // The frequency and length are expressions, not numbers, and their values are not
            // checked here.
            if (intervalFrequency == null)
                throw new ArgumentNullException(nameof(intervalFrequency));
            // Like the other operands, the interval length is checked before anything is assigned,
            // so a failed constructor leaves no partially set fields.
            if (intervalLength == null)
                throw new ArgumentNullException(nameof(intervalLength));
            // The assignments happen only after every check has passed, so a failed construction
            // never leaves a partially initialised instance.
            this.from = from;
            this.to = to;
            this.intervalFrequency = intervalFrequency;
            this.intervalLength = intervalLength;
            // The flag is serialized without IsRequired. When it is absent from the payload it
            // reads back as false, matching the constructor default.
            this.useAtMostCalculation = useAtMostCalculation;
        }

        /// <summary>
        ///   Step which starts transition
        /// </summary>
        public ObjectExpression From => from;

        /// <summary>
        ///   Step which ends transition
        /// </summary>
        public ObjectExpression To => to;

        /// <summary>
        ///   Frequency of transition interval
        /// </summary>
        public ObjectExpression IntervalFrequency => intervalFrequency;

        /// <summary>
        ///   Length of transition interval
        /// </summary>
        public ObjectExpression IntervalLength => intervalLength;

        /// <summary>
        /// Specifies whether to use calculation at most calculation
        /// </summary>
        public bool UseAtMostCalculation => useAtMostCalculation;

        /// <summary>
        ///   Makes deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public ProcessFilterTransitionBetweenStepsExpression Clone() =>
            new(ProcessId, From.Clone(), To.Clone(), IntervalFrequency.Clone(), IntervalLength.Clone(), UseAtMostCalculation);

        #region Equality

        /// <summary>
        ///   Gets the hash code to verify equality
        /// </summary>
        /// <returns>hash code to test for equality</returns>
        public override int GetHashCode() =>
            unchecked(base.GetHashCode() ^ From.GetHashCode() ^ To.GetHashCode() ^ IntervalFrequency.GetHashCode() ^
                      IntervalLength.GetHashCode()^UseAtMostCalculation.GetHashCode());

        /// <summary>
        ///   Checks whether another <see cref="ProcessFilterTransitionBetweenStepsExpression" /> instance is equal to this instance.
        /// </summary>
        /// <param name="other">another <see cref="ProcessFilterTransitionBetweenStepsExpression" /></param>
        /// <returns>
        ///   true if another <see cref="ProcessFilterTransitionBetweenStepsExpression" /> instance is equal to this instance,
        ///   false otherwise
        /// </returns>
        public bool Equals(ProcessFilterTransitionBetweenStepsExpression other) =>
            other != null && base.Equals(other) && other.From == From && other.To == To &&
            other.IntervalFrequency == IntervalFrequency && other.IntervalLength == IntervalLength&&other.UseAtMostCalculation==UseAtMostCalculation;

        #endregion
        
        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.ProcessFilterTransitionBetweenSteps;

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
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitProcessFilterTransitionBetweenSteps(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitProcessFilterTransitionBetweenSteps(this, context);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="obj">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public override bool Equals(object obj) => Equals(obj as ProcessFilterTransitionBetweenStepsExpression);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="other">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public sealed override bool Equals(ProcessFilterExpression other) => Equals(other as ProcessFilterTransitionBetweenStepsExpression);
    }
}
