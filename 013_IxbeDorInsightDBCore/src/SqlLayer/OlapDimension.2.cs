using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Базовый класс для измерений.
    /// </summary>
    [DebuggerDisplay("Name={FormatName(Name)}")]
    public abstract class OlapDimension : OlapExpression
    {
        /// <summary>
        /// The name and the hierarchy must both be non-empty. The serial number is stored without
        /// any range check.
        /// </summary>
        protected OlapDimension(string name, string hierarchy, int serialNumber)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (String.IsNullOrEmpty(hierarchy))
            {
                throw new ArgumentNullException("hierarchy");
            }

            Name = name;
            Hierarchy = hierarchy;
            SerialNumber = serialNumber;
        }

        /// <summary>
        /// Имя измерения.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Иерархия измерения.
        /// </summary>
        public string Hierarchy { get; protected set; }

        /// <summary>
        /// Порядковый номер оси, на которую проецируется заданное измерение.
        /// </summary>
        public int SerialNumber { get; protected set; }
    }
}
