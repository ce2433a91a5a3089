/*
 * A list of KPI scope values built on ListForHashtableKey<object>, with an additivity flag and a
 * check for the shared unknown-value marker. A static matcher decides whether a requested scope
 * value fits a set of real values.
 */
namespace IxbeDor.Insight.DataDefs.KPIInstances.KPIScopes
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using IxbeDor.Insight.Common.FrameworkExtentions;
    using IxbeDor.Insight.DataDefs.KPIInstances.KPIScopes.Values;


    [Serializable]
    public class KPIScopeInstance: ListForHashtableKey<object>
    {
        #region Конструкторы и деструкторы

        public KPIScopeInstance(IEnumerable<object> collection): base(collection)
        {
        }

        public KPIScopeInstance()
        {
        }

        #endregion
        /// <summary>
        /// Starts true for every new instance, clones included, because CloneWithoutValuesCopy does
        /// not carry it over.
        /// </summary>
        public bool IsAdditiveScope = true;
       

        #region Открытые свойства

        public bool ContainsUnknownValues
        {
            get
            {
                // The check compares references, so only the shared UnknownScopeValue instance
                // counts, not another object that compares equal to it.
                return this.Any(value => ReferenceEquals(value, ImplicitScopeValue.UnknownScopeValue));
            }
        }

        #endregion Открытые свойства

        #region Открытые методы


        /// <summary>
        /// Алгоритм совпадения значения скоупа. Сравнение происходит по следующему алгоритму:
        /// 1) Если скоупы по ссылке или по содержимому равны, то ок
        /// 2) Пробуем сравнить их с использованием ToString
        /// </summary>
        /// <param name="scopeItemValueToMatch">Значение скоупа на сравнение</param>
        /// <param name="realScopeItemValues">Значение скоупа из коллекции</param>
        /// <returns>Равны или нет</returns>
        public static bool IsValuesMatchScopeItem(object scopeItemValueToMatch, IEnumerable realScopeItemValues)
        {
            // A null or Total requested value matches everything, even an empty
            // realScopeItemValues.
            if (scopeItemValueToMatch == null ||
                scopeItemValueToMatch.Equals(ImplicitScopeValue.TotalScopeValue))
                return true;

            foreach (var realScopeItemValue in realScopeItemValues)
            {
                // The static object.Equals also copes with a null real value.
                if (Equals(scopeItemValueToMatch, realScopeItemValue)) return true;
                if (realScopeItemValue != null)
                {
                    // The text fallback lets values of different types match, e.g. int 5 and
                    // string "5" both give "5".
                    if (scopeItemValueToMatch.ToString() == realScopeItemValue.ToString()) return true;
                }
            }
            // Reached for an empty collection or when no value matched by Equals or by text.
            return false;
        }

        public KPIScopeInstance CloneWithoutValuesCopy()
        {
            // Builds a new instance from this one's elements; IsAdditiveScope is reset to its
            // default of true.
            return new KPIScopeInstance(this);
        }

        #endregion Открытые методы

    }
}
