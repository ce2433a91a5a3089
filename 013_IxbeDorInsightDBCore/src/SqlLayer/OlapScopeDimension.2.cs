/*
 * A dimension restricted to a set of member values. With no values it renders all members. For SAP
 * BW connections it renders a FILTER on member captions, and otherwise an explicit set of member
 * paths. Values are fixed at construction, and visitors are dispatched to
 * VisitOlapScopeDimensionValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Условное измерение по обрасти выборки.
    /// </summary>
    [DebuggerDisplay("Name={FormatName(Name)}")]
    public sealed class OlapScopeDimension : OlapDimension
    {
        /// <summary>
        /// Создание нового экземпляра объекта <see cref="OlapScopeDimension"/> по имени, иерархии и 
        /// порядковому номеру и порядке сортировки
        /// оси, на которую проецируется заданное измерение.
        /// </summary>
        /// <param name="name">Имя измерения.</param>
        /// <param name="hierarchy">Иерархия измерения.</param>
        /// <param name="serialNumber">Порядковый номер оси, на которую проецируется заданное измерение.</param>
        /// <param name="sortByName">Порядок сортировки.</param>
        public OlapScopeDimension(string name, string hierarchy, int serialNumber, bool sortByName = false, params string[] values)
            : base(name, hierarchy, serialNumber)
        {
            // A null params array becomes an empty list, which selects the ALLMEMBERS form.
            Values = new ReadOnlyCollection<string>(values ?? new string[0]);
            SortByName = sortByName;
        }

        public bool SortByName
        {
            get;
        }

        /// <summary>
        /// Набор значений.
        /// </summary>
        public ReadOnlyCollection<string> Values { get; }

        protected override string GetMdx(QueryEnvironment environment)
        {
            if (!Values.Any())
            {
                return string.Concat(Name, ".ALLMEMBERS");
            }

            if (environment.ConnectionInfo.DatabaseType == EDatabaseType.SapBW)
            {
                // Each value becomes a caption condition, and the conditions are joined with OR,
                // so a member matching any one value passes.
                var filters = Values.Select(ValueCaptionFilter);
                var filger = string.Join(" OR ", filters);

                return string.Format("FILTER({0}.AllMembers,{1})", Name, filger);
            }

            // Each value is split on '&' into key parts: "A&B" becomes "[A].[B]" and "X" becomes
            // "[X]", appended to Name. With SortByName and several parts, only the first two
            // dot-separated segments of Name are kept. Name "[D].[H].[L]" with "A&B" gives
            // "[D].[H].[A].[B]". A single value comes back without braces.
            string result = FormatSet(
                // ReSharper disable once PossibleMultipleEnumeration
                Values.Select(item => new {parts = item.Split('&')})
                .Select(a => new { a, name = SortByName && a.parts.Length > 1 ? string.Join(".", Name.Split('.').Take(2)) : Name})
                .Select(a => new { a, filterPart = a.a.parts.Length == 1 ? string.Format("[{0}]", a.a.parts[0]) : string.Format("[{0}]", string.Join("].[", a.a.parts)) })
                .Select(a => string.Format("{0}.{1}", a.a.name, a.filterPart))
                );

            return result;
        }

        private string ValueCaptionFilter(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            // Without a double quote, the caption must equal the value exactly; apostrophes are
            // doubled for the MDX string literal.
            if (!value.Contains("\""))
            {
                return string.Format("{0}.CurrentMember.MEMBER_CAPTION='{1}'", Name, value.Replace("'", "''"));
            }

            // A double quote stands for one character of any kind. The caption length must match
            // the whole value, and each piece between quotes must appear at its position.
            var lengthFilter = string.Format("LEN({0}.CurrentMember.MEMBER_CAPTION)= {1}", Name, value.Length);

            var filters = new List<string> {lengthFilter};

            var parts = value.Split(new[] {'\"'}, StringSplitOptions.RemoveEmptyEntries);

            var startPosition = 1;
            foreach (var part in parts)
            {
                var caption = part.TrimEnd();

                var filter = string.Format("MID({0}.CurrentMember.MEMBER_CAPTION,{1},{2})= '{3}'", Name, startPosition, caption.Length, caption.Replace("'", "''"));

                filters.Add(filter);

                // The next piece starts after this piece and one quote character. For ab"cd this
                // checks LEN = 5, then MID at 1 for 2 characters = 'ab', then MID at 4 for 2
                // characters = 'cd'.
                startPosition += part.Length + 1;
            }

            return string.Join(" AND ", filters);
        }

        #region Explicit implementation of ISqlLayerVisitable interface

        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.VisitOlapScopeDimensionValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            return visitor.VisitOlapScopeDimensionValue(this, context);
        }

        #endregion Explicit implementation of ISqlLayerVisitable interface
    }
}
