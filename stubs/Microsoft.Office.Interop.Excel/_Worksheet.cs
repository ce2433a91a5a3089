// Stand-in for Microsoft.Office.Interop.Excel._Worksheet (Excel COM interop, not here). Range is a
// range over the whole sheet whose indexer takes two cell names ("A1", "C10").
namespace Microsoft.Office.Interop.Excel
{
    public interface _Worksheet
    {
        string Name { get; }

        Range UsedRange { get; }

        Range Cells { get; }

        Range Columns { get; }

        Range Rows { get; }

        Range Range { get; }
    }
}
