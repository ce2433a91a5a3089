using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Builds an equality comparer (and an ordering) from a list of members: two items are equal
    /// when every member is equal, and they are ordered by the members in the order added.
    /// </summary>
    public sealed class ComparerBuilder<T>
    {
        private static readonly MethodInfo AddTypedMethod =
            typeof(ComparerBuilder<T>).GetMethod(nameof(AddTyped), BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly List<Member> _members = new List<Member>();
        private EqualityComparer<T> _equalityComparer;

        public ComparerBuilder()
            : this(false)
        {
        }

        /// <param name="compareTypes">When true, items of different runtime types are never equal.</param>
        public ComparerBuilder(bool compareTypes)
        {
            CompareTypes = compareTypes;
        }

        public bool CompareTypes { get; }

        /// <summary>
        /// Adds a member compared with comparer, or with the default comparer of its type.
        /// </summary>
        public ComparerBuilder<T> AddEquality<TKey>(Func<T, TKey> selector, IEqualityComparer<TKey> comparer = null)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            return AddTyped(selector, comparer, null);
        }

        /// <summary>
        /// Adds a member whose comparer is made only when first needed, so a member can be compared
        /// with a comparer that is still being built (for example the one this builder makes).
        /// </summary>
        public ComparerBuilder<T> AddEquality<TKey, TComparer>(Func<T, TKey> selector, Lazy<TComparer> comparer)
            where TComparer : IEqualityComparer<TKey>
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));
            if (comparer == null)
                throw new ArgumentNullException(nameof(comparer));

            _equalityComparer = null;
            _members.Add(new Member(
                (x, y) => comparer.Value.Equals(selector(x), selector(y)),
                item => Comparers.NullSafeHash(comparer.Value, selector(item)),
                (x, y) => Comparer<TKey>.Default.Compare(selector(x), selector(y))));
            return this;
        }

        /// <summary>
        /// The comparer this builder makes, created on first use: by then all members must have
        /// been added. It lets a member refer to the comparer of its own type.
        /// </summary>
        public Lazy<EqualityComparer<T>> CreateLazyEqualityComparer(LazyThreadSafetyMode mode = LazyThreadSafetyMode.ExecutionAndPublication)
        {
            return new Lazy<EqualityComparer<T>>(ToEqualityComparer, mode);
        }

        /// <summary>
        /// Adds a member given as a lambda over T whose type is known only at run time. equality and
        /// comparison are expressions giving the comparer objects (generic or not); null means the
        /// default comparer of the member type.
        /// </summary>
        public ComparerBuilder<T> Add(LambdaExpression property, Expression equality, Expression comparison)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));

            var getter = property.Compile();
            return (ComparerBuilder<T>)AddTypedMethod.MakeGenericMethod(property.ReturnType)
                .Invoke(this, new[] { getter, Evaluate(equality), Evaluate(comparison) });
        }

        /// <summary>
        /// The same instance is returned until another member is added.
        /// </summary>
        public EqualityComparer<T> ToEqualityComparer()
        {
            var comparer = _equalityComparer;
            if (comparer == null)
            {
                comparer = new BuiltEqualityComparer(_members.ToArray(), CompareTypes);
                _equalityComparer = comparer;
            }

            return comparer;
        }

        /// <summary>
        /// Orders by the members in the order added; a null item comes first.
        /// </summary>
        public Comparer<T> ToComparer()
        {
            var members = _members.ToArray();
            return Comparer<T>.Create((x, y) =>
            {
                if (ReferenceEquals(x, y))
                    return 0;
                if (x == null)
                    return -1;
                if (y == null)
                    return 1;

                foreach (var member in members)
                {
                    var result = member.Compare(x, y);
                    if (result != 0)
                        return result;
                }

                return 0;
            });
        }

        private ComparerBuilder<T> AddTyped<TKey>(Func<T, TKey> selector, object equality, object comparison)
        {
            var equalityComparer = equality as IEqualityComparer<TKey>
                                   ?? (equality is IEqualityComparer plain ? new PlainEqualityComparer<TKey>(plain) : (IEqualityComparer<TKey>)null)
                                   ?? EqualityComparer<TKey>.Default;
            var comparer = comparison as IComparer<TKey>
                           ?? (comparison is IComparer plainComparer ? Comparer<TKey>.Create((a, b) => plainComparer.Compare(a, b)) : (IComparer<TKey>)null)
                           ?? Comparer<TKey>.Default;

            _equalityComparer = null;
            _members.Add(new Member(
                (x, y) => equalityComparer.Equals(selector(x), selector(y)),
                item => Comparers.NullSafeHash(equalityComparer, selector(item)),
                (x, y) => comparer.Compare(selector(x), selector(y))));
            return this;
        }

        private static object Evaluate(Expression expression)
        {
            switch (expression)
            {
                case null:
                    return null;
                case ConstantExpression constant:
                    return constant.Value;
                default:
                    return Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile()();
            }
        }

        private sealed class Member
        {
            public Member(Func<T, T, bool> equals, Func<T, int> hash, Func<T, T, int> compare)
            {
                IsEqual = equals;
                Hash = hash;
                Compare = compare;
            }

            public Func<T, T, bool> IsEqual { get; }

            public Func<T, int> Hash { get; }

            public Func<T, T, int> Compare { get; }
        }

        private sealed class PlainEqualityComparer<TKey> : IEqualityComparer<TKey>
        {
            private readonly IEqualityComparer _inner;

            public PlainEqualityComparer(IEqualityComparer inner)
            {
                _inner = inner;
            }

            public bool Equals(TKey x, TKey y) => _inner.Equals(x, y);

            public int GetHashCode(TKey obj) => _inner.GetHashCode(obj);
        }

        private sealed class BuiltEqualityComparer : EqualityComparer<T>
        {
            private readonly Member[] _members;
            private readonly bool _compareTypes;

            public BuiltEqualityComparer(Member[] members, bool compareTypes)
            {
                _members = members;
                _compareTypes = compareTypes;
            }

            public override bool Equals(T x, T y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;
                if (_compareTypes && x.GetType() != y.GetType())
                    return false;

                foreach (var member in _members)
                {
                    if (!member.IsEqual(x, y))
                        return false;
                }

                return true;
            }

            public override int GetHashCode(T obj)
            {
                if (obj == null)
                    return 0;

                var hash = _compareTypes ? obj.GetType().GetHashCode() : 0;
                for (var index = 0; index < _members.Length; index++)
                    hash ^= Comparers.RotateRight(_members[index].Hash(obj), index + 1);

                return hash;
            }
        }
    }
}
