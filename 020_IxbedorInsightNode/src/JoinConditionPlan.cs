/*
 * Holds the match test for a join between left and right items, with optional hash functions for
 * both sides, and can produce the same plan with the sides swapped. The one-type subclass only
 * fixes both sides to T. Reading a hash function is allowed only when the plan provides hashing.
 */
using System;

namespace Ixbedor.Insight.Node
{
    internal class JoinConditionPlan<T> : JoinConditionPlan<T, T>
    {
        public JoinConditionPlan(Func<T, T, bool> leftFitsRightFunc, Func<T, int?> getHashCodeLeft, Func<T, int?> getHashCodeRight) : base(leftFitsRightFunc, getHashCodeLeft, getHashCodeRight)
        {
        }
    }

    internal class JoinConditionPlan<TLeft, TRight>
    {
        private readonly Func<TLeft, TRight, bool> leftFitsRightFunc;
        private readonly Func<TLeft, int?> getHashCodeLeft;
        private readonly Func<TRight, int?> getHashCodeRight;

        public JoinConditionPlan(Func<TLeft, TRight, bool> leftFitsRightFunc, Func<TLeft, int?> getHashCodeLeft, Func<TRight, int?> getHashCodeRight)
        {
            if (leftFitsRightFunc == null)
            {
                throw new ArgumentNullException(nameof(leftFitsRightFunc));
            }

            // The XOR is true when exactly one hash function is missing, so a plan holds both or
            // neither, and ProvidesHashing can test just the left one.
            if ((getHashCodeLeft == null) ^ (getHashCodeRight == null))
            {
                throw new ArgumentNullException(getHashCodeLeft == null ? nameof(getHashCodeLeft) : nameof(getHashCodeRight), "Hash code funcs must be provdided for both sides (or must be ommited for both of them)");
            }

            this.leftFitsRightFunc = leftFitsRightFunc;
            this.getHashCodeLeft = getHashCodeLeft;
            this.getHashCodeRight = getHashCodeRight;

            ProvidesHashing = getHashCodeLeft != null;
        }

        public bool LeftFitsRight(TLeft left, TRight right)
        {
            return leftFitsRightFunc(left, right);
        }

        /// <summary>
        /// The arguments of the match test are swapped and the hash functions trade places, so the
        /// reversed plan's left side is this plan's right side.
        /// </summary>
        public JoinConditionPlan<TRight, TLeft> GetReversed()
        {
            // The hash functions are passed as stored, so a plan without hashing reverses to a
            // plan without hashing.
            return new JoinConditionPlan<TRight, TLeft>((l, r) => leftFitsRightFunc(r, l), getHashCodeRight, getHashCodeLeft);
        }

        public bool ProvidesHashing { get; }

        /// <summary>
        /// Reading either hash function on a plan without hashing throws InvalidOperationException,
        /// so callers must check ProvidesHashing first.
        /// </summary>
        public Func<TLeft, int?> GetHashCodeLeft
        {
            get
            {
                CheckSuppliesHashing();
                return getHashCodeLeft;
            }
        }

        public Func<TRight, int?> GetHashCodeRight
        {
            get
            {
                CheckSuppliesHashing();
                return getHashCodeRight;
            }
        }

        private void CheckSuppliesHashing()
        {
            if (!ProvidesHashing)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
