/*
 * Base for objects that emit MDX text rather than SQL, so OLAP pieces can take part in the SQL
 * layer. ISQLCodeContainer.GetSQL and ToString both route to the abstract GetMdx. The explicit
 * ISqlLayerVisitable members forward to protected abstract AcceptVisitor overloads that each
 * subclass implements. Static helpers give subclasses bracketed names and formatted tuples and
 * sets. The alias prefix is always empty and ignores writes, so AliasManager gives these objects
 * bare numbers as aliases.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Базовый класс для языков запросов OLAP-систем.
    /// </summary>
    public abstract class OlapCode : ISQLCodeContainer, ISqlLayerVisitable
    {
        protected abstract string GetMdx(QueryEnvironment environment);

        [DebuggerNonUserCode]
        protected abstract void AcceptVisitor(SqlLayerVisitor visitor);

        [DebuggerNonUserCode]
        protected abstract TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context);

        /// <summary>
        /// Форматирование имени объекта OLAP-системы.
        /// </summary>
        /// <param name="value">Выражение для форматирования. Должно быть непустым значением.</param>
        /// <returns>Форматированное значение.</returns>        
        protected static string FormatName(string value)
        {
            // An empty name is refused with the same ArgumentNullException as a null one.
            if (String.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            // A name counts as already quoted only if it both starts with '[' and ends with ']'.
            // "Sales" becomes "[Sales]", while "[Sales]" is left as it is.
            return value.First() == '[' && value.Last() == ']' ? value : "[" + value + "]";
        }

        /// <summary>
        /// Форматирование кортежа OLAP-запроса.
        /// </summary>
        /// <param name="source">Коллекция выражений. Допускается <see langword="null"/>.</param>
        /// <param name="delimeter">Разделитель выражений входных параметров.</param>
        /// <returns>Сформированная строка.</returns>
        protected static string FormatTuple(IEnumerable<string> source, string delimeter = ",")
        {
            return FormatCollection(source, "(", ")", delimeter);
        }

        protected static string FormatSet(IEnumerable<string> source)
        {
            return FormatCollection(source, "{", "}", ",");
        }

        private static string FormatCollection(IEnumerable<string> source, string open, string close,
            string delimeter = ",")
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // ReSharper disable once PossibleMultipleEnumeration
            var items = source as string[] ?? source.ToArray();
            // Zero items give the brackets around a single space, such as "{ }". A single item is
            // returned bare, without brackets.
            switch (items.Length)
            {
                case 0:
                    return String.Concat(open, ' ', close);

                case 1:
                    return items[0];

                default:
                    // With several items, each goes on its own line indented by two spaces, and
                    // the delimiter ends every line but the last; the closing bracket goes on a
                    // new line. As a set, {"a","b"} gives four lines: "{", "  a,", "  b", "}".
                    var tabulation = String.Concat(Environment.NewLine, "  ");
                    var values = tabulation;
                    // ReSharper disable once PossibleMultipleEnumeration
                    values +=
                        string.Join(String.Concat(delimeter, tabulation),
                            source);
                    return String.Concat(open, values, Environment.NewLine, close);
            }
        }

        /// <summary>
        /// Вывод текста запроса OLAP-системы.
        /// </summary>
        /// <returns>Текст запроса OLAP-системы.</returns>
        public override string ToString()
        {
            // Text is produced against a connection built from three empty strings rather than a
            // real one.
            QueryEnvironment environment = new QueryEnvironment(new ConnectionInformation(string.Empty, string.Empty, string.Empty), false);

            string result = GetMdx(environment);

            return result;
        }

        #region Реализация ISQLCodeContainer

        string ISQLCodeContainer.GetSQL(QueryEnvironment environment)
        {
            return GetMdx(environment);
        }

        #endregion Реализация ISQLCodeContainer

        string ISQLCodeContainer.AliasNamePrefix
        {
            [DebuggerStepThrough]
            get
            {
                return string.Empty;
            }

            // Assigned values are discarded.
            set { }
        }

        #region Explicit implementation of ISqlLayerVisitable interface

        [DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            AcceptVisitor(visitor);
        }

        [DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            return AcceptVisitor(visitor, context);
        }

        #endregion Explicit implementation of ISqlLayerVisitable interface
    }
}
