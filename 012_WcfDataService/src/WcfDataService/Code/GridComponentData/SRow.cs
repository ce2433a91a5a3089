/*
 * Joins a row's cells with the first cell's delimiter; an empty row yields an empty string.
 */
namespace WcfDataService.Code.GridComponentData
{
    using System.Collections.ObjectModel;
    using System.Linq;

    internal class SRow : Collection<SCell>
    {
        public override string ToString()
        {
            return Count != 0 ? string.Join(this[0].Delimiter.ToString(), this) : string.Empty;
        }
    }
}
