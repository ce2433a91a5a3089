namespace IxbeDor.Insight.DataDefs.Reports
{
  /// <summary>
  /// Represents an enum that defines the data in a grid report that should be exported.
  /// </summary>
  public enum GridExportContent
  {
    /// <summary>
    /// How much of a grid report to export; each member covers more than the one before.
    /// </summary>
    CurrentPageTopDrilldown,
    /// <summary>
    /// All pages, top level only.
    /// </summary>
    AllPagesTopDrilldown,
    /// <summary>
    /// All pages with every drill-down level.
    /// </summary>
    AllPagesAllDrilldowns,
  }
}
