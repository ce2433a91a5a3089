/*
 * Produces the same export as CSVGenerator but separates columns with tab characters.
 */
namespace WcfDataService.Code.GridComponentData
{
    internal class TsvGenerator : CSVGenerator
    {
        public TsvGenerator(ReportFiltersData reportFiltersData, bool flatExport)
            : base(reportFiltersData, flatExport)
        {
        }

        protected override char ColumnDelimiter => '\t';
    }
}
