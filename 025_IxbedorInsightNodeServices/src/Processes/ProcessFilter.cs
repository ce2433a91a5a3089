using System;

namespace Ixbedor.Insight.Node.Services.Processes
{
    /// <summary>
    /// Представляет фильтр процессов.
    /// </summary>
    internal abstract class ProcessFilter<TItem>
    {
        #region Members

        /// <summary>
        /// Определяет является ли фильтр инвертированным.
        /// </summary>
        public bool IsInverted { get; protected set; }

        /// <summary>
        /// Определяет является ли фильтр пустым.
        /// </summary>
        public bool IsEmptyFilter { get; protected set; }

        #endregion

        /// <summary>
        /// Determines whether the specified item satisfies query.
        /// </summary>
        /// <param name="item">The item to be tested.</param>
        /// <returns>Returns <value>true</value> if specified item satisfies query.</returns>
        public bool IsStatisy(TItem item)
        {
            // Null items are rejected here so IsStatisyCore never receives null.
            if (item == null) throw new ArgumentNullException(nameof(item));

            // XOR applies inversion after the empty check, so an empty filter passes everything,
            // and inverted, rejects everything.
            return this.IsInverted ^ (this.IsEmptyFilter || this.IsStatisyCore(item));
        }


        /// <summary>
        /// Determines whether the specified item satisfies query core.
        /// </summary>
        /// <param name="item">The item to be tested.</param>
        /// <returns>Returns <value>true</value> if specified item satisfies query.</returns>
        protected abstract bool IsStatisyCore(TItem item);
    }
}
