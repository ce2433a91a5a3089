// Stand-in for Microsoft.Office.Interop.Excel.Sheets (Excel COM interop, not here): the sheets of a
// workbook, by 1-based index or by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Sheets : IEnumerable
    {
        private readonly List<Worksheet> sheets;

        internal Sheets(List<Worksheet> sheets)
        {
            this.sheets = sheets;
        }

        public int Count => sheets.Count;

        public Worksheet this[object Index]
        {
            get
            {
                if (Index is string name)
                    return sheets.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                        ?? throw new ArgumentException($"No sheet named \"{name}\"");
                return sheets[Convert.ToInt32(Index) - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return sheets.GetEnumerator();
        }
    }
}
