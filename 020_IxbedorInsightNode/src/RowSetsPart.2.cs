using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Представляет набор записей - одну связку.
    /// Например, набор строк или записей.
    /// </summary>
    /// <typeparam name="TSource">Идентификатор источника.</typeparam>
    /// <typeparam name="TColumn">Идентификатор колонки.</typeparam>
    sealed class RowSetsPart<TSource, TColumn> : IEnumerable<RowSetsPartRow<TSource, TColumn>>
    {
        /// <summary>Общее количество значений во всех записях.</summary>
        readonly Lazy<int> ItemsCountInternal;

        /// <summary>
        /// Список, каждый элемент которого — строка или запись.
        /// </summary>
        readonly IList<ItemCollection<object>> Rows = new List<ItemCollection<object>>();

        /// <summary>Создает экземпляр класса.</summary>
        public RowSetsPart()
        {
            // The count is computed once, on first use, from Links. This works because Links is
            // assigned only inside the Create methods, before the instance is returned. With
            // LazyThreadSafetyMode.None, the first access must not race between threads.
            ItemsCountInternal = new Lazy<int>(() => Links.Sum(item => item.Value.Count), LazyThreadSafetyMode.None);
        }

        /// <summary>
        /// Контролирует соотношение между псевдонимом источника данных и его колонками и позицией для быстрого доступа к ним.
        /// Псевдоним - синоним слова "источник данных" для обеспечения уникальности источников данных в связке.
        /// Колонка - поименнованный, и в последствии, типизированный параметр анализируемого объекта.
        /// </summary>
        public ReadOnlyDictionary<TSource, ReadOnlyDictionary<TColumn, int>> Links
        {
            get;
            private set;
        }

        /// <summary>Общее количество значений во всех записях.</summary>
        public int ItemsCount => ItemsCountInternal.Value;

        /// <summary>Возвращает пустую строку для эуой связки.</summary>
        public RowSetsPartRow<TSource, TColumn> EmptyRow()
        {
            var row = new RowSetsPartRow<TSource, TColumn>(this);
            // The empty row is as wide as all columns of all sources together.
            row.SetNullRow(ItemsCount);

            return row;
        }

        /// <summary>
        /// Создает экземпляр класса.
        /// </summary>
        /// <param name="alias">Псевдоним используемого источника.</param>
        /// <param name="names">Поименнованные параметры анализируемого объекта.</param>
        /// <param name="rows">Строки или записи с конкретными значениями.</param>
        /// <returns>Экземпляр класса.</returns>
        public static RowSetsPart<TSource, TColumn> Create(
            TSource alias,
            ICollection<TColumn> names,
            IEnumerable<ItemCollection<object>> rows)
        {
            if (alias == null)
                throw new ArgumentNullException(nameof(alias));

            if (names == null)
                throw new ArgumentNullException(nameof(names));

            if (rows == null)
                throw new ArgumentNullException(nameof(rows));

            // Links is set in the object initializer, which runs before ItemsCount can first be
            // read.
            var result = new RowSetsPart<TSource, TColumn>()
                         {
                             Links = new Dictionary<TSource, ReadOnlyDictionary<TColumn, int>>
                                     {
                                         {
                                             alias, names.Indexed()
                                                         .ToDictionary()
                                                         .ToReadOnly()
                                         },
                                     }
                                     .ToReadOnly(),
                         };

            // Rows are stored as given; their width is not checked against names.
            result.Rows.AddRange(rows);

            return result;
        }

        /// <summary>
        /// Извлекает порядковый номер поименнованной колонки у анализируемого объекта, взятого у источника данных с конкртеным псевдонимом.
        /// </summary>
        /// <param name="alias">Псевдоним источника данных.</param>
        /// <param name="name">Имя колонки.</param>
        /// <returns>Порядковый номер поименнованной колонки у анализируемого объекта.</returns>
        public int Index(TSource alias, TColumn name)
        {
            // Throws KeyNotFoundException when either the alias or the column is absent.
            return Links[alias][name];
        }

        /// <summary>Возвращает все псевдонимы и поименованные колонки данной связки.</summary>
        /// <returns>Псевдонимы и поименованные колонки набора записей.</returns>
        public IList<Tuple<TSource, TColumn>> GetNames()
        {
            // The pairs are sorted by position, so the result matches the layout of the values
            // inside each row.
            return Links.SelectMany(item => item.Value, (item, subitem) => new { item, subitem })
                        .OrderBy(a => a.subitem.Value)
                        .Select(a => Tuple.Create(a.item.Key, a.subitem.Key))
                        .ToList();
        }

        /// <summary>
        /// Создает единый экземпляр связки по двум полученным.
        /// </summary>
        /// <param name="first">Набор записей полученный на одном конце связи Join.</param>
        /// <param name="second">Набор записей полученный на другом конце связи Join.</param>
        /// <param name="rows">Строки или записи объединенного набора.</param>
        /// <returns>Единый набор записей.</returns>
        public static RowSetsPart<TSource, TColumn> Create(
            RowSetsPart<TSource, TColumn> first,
            RowSetsPart<TSource, TColumn> second,
            IEnumerable<ItemCollection<object>> rows)
        {
            if (first == null)
                throw new ArgumentNullException(nameof(first));

            if (second == null)
                throw new ArgumentNullException(nameof(second));

            if (rows == null)
                throw new ArgumentNullException(nameof(rows));

            var resultNames = new Dictionary<TSource, ReadOnlyDictionary<TColumn, int>>();

            var result = new RowSetsPart<TSource, TColumn>();
            var shift = 0;
            var currentShift = 0;

            Action<RowSetsPart<TSource, TColumn>> addNames = sourcePart =>
                                                             {
                                                                 foreach (var sourceLinks in sourcePart.Links)
                                                                 {
                                                                     var links = new Dictionary<TColumn, int>();
                                                                     foreach (var link in sourceLinks.Value)
                                                                     {
                                                                         links.Add(link.Key, link.Value + shift);
                                                                         currentShift++;
                                                                     }

                                                                     // The indexer overwrites rather than adds, so an
                                                                     // alias present in both sets keeps only the columns
                                                                     // from second.
                                                                     resultNames[sourceLinks.Key] = links.ToReadOnly();
                                                                 }
                                                             };

            // Positions are built in two passes so that the second set's columns land after the
            // first's. If first has 3 columns (0..2) and second has 2 (0..1), the second's become
            // 3 and 4.
            addNames(first);
            // currentShift has counted every column of first by now, so it becomes the offset for
            // second. This assumes first's positions are exactly 0..count-1 with no gaps.
            shift = currentShift;
            addNames(second);

            result.Links = resultNames.ToReadOnly();
            // The rows are taken as given. Their values must already be laid out as first's
            // columns followed by second's, or the shifted positions point at the wrong values.
            result.Rows.AddRange(rows);

            return result;
        }

        /// <summary>
        /// Возвращает true, если источник данных содержится в экземпляре.
        /// </summary>
        /// <param name="source">Источник данных.</param>
        /// <returns>True, если источник данных содержится в экземпляре.</returns>
        public bool HasSource(TSource source)
        {
            return Links.ContainsKey(source);
        }

        /// <summary>
        /// Возвращает все строки по порядку.
        /// </summary>
        /// <param name="aliasNamePairs">Псевдонимы и имена колонок в том порядке, в котором их нужно выводить дальше. Если не указано, то в оригинальном.</param>
        /// <returns>Все строки по порядку.</returns>
        public IEnumerable<ItemCollection<object>> GetRows(ICollection<Tuple<TSource, TColumn>> aliasNamePairs = null)
        {
            // Without an order, this returns the internal list itself, not a copy.
            if (aliasNamePairs == null)
                return Rows;

            var result = new List<ItemCollection<object>>(Rows.Count);

            // Positions are resolved once, before the loop, so an unknown alias or column throws
            // before any row is built. A pair listed twice yields that value twice in each row.
            var links = aliasNamePairs.Select(link => Index(link.Item1, link.Item2)).ToList();

            foreach (var row in Rows)
            {
                // Each output row holds only the requested columns, in the requested order.
                var newRow = new ItemCollection<object>(links.Count);
                foreach (var link in links)
                    newRow.Add(row[link]);

                result.Add(newRow);
            }

            return result;
        }

        /// <summary>Возвращает перечислитель.</summary>
        /// <returns>Перечислитель.</returns>
        public IEnumerator<RowSetsPartRow<TSource, TColumn>> GetEnumerator()
        {
            foreach (var item in Rows)
            {
                // A new wrapper is created for every row. Enumeration is deferred and reads Rows
                // on each pass.
                var result = new RowSetsPartRow<TSource, TColumn>(this);
                result.SetRow(item);

                yield return result;
            }
        }

        /// <summary>
        /// This is the number of rows, not the number of values; ItemsCount gives the width of one
        /// row.
        /// </summary>
        public int RowCount => Rows.Count;

        /// <summary>Возвращает перечислитель.</summary>
        /// <returns>Перечислитель.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
