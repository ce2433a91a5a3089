using IxbeDor.Insight.DBCore.SqlLayer;

using static IxbeDor.Insight.DataProcessing.QueryExtensions;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Describes the precalculated business-calendar table with one typed column expression per
  /// column, all sharing the same alias.
  /// </summary>
  public sealed class CalculatedCalendarRowTable
  {
    /// <summary>
    /// Name of the CalculatedCalendarRow table.
    /// </summary>
    public const string TableName = "InsightCalculatedCalendarRow";

    /// <summary>
    /// Initializes the instance of the CalculatedCalendarRow table,
    /// using the 'CalendarRow' alias.
    /// </summary>
    public CalculatedCalendarRowTable() : this ("CalendarRow") { }

    /// <summary>
    /// Initializes the instance of the CalculatedCalendarRow table,
    /// using the specified alias.
    /// </summary>
    /// <param name="alias">The table alias to use.</param>
    public CalculatedCalendarRowTable (string? alias)
    {
      // The alias is applied through AliasPrefix, so FindMapping compares a mapping's TableAlias
      // against this value. The default instance uses "CalendarRow".
      Table       = new SqlTable (TableName) { AliasPrefix = alias };

      CalendarId  = Table.CreateColumn ("CalendarId", MetadataType.Guid, null);

      // Day and the time columns are typed as DateTime, while the working-day and working-minute
      // counts are Int. Queries over these columns depend on those types.
      Day       = Table.CreateColumn ("Day", MetadataType.DateTime, null);
      IsBusiness = Table.CreateColumn ("IsBusiness",  MetadataType.Bool,     null);
      StartTime  = Table.CreateColumn ("StartTime",  MetadataType.DateTime, null);
      EndTime    = Table.CreateColumn ("EndTime",    MetadataType.DateTime, null);
      NextStartTime = Table.CreateColumn ("NextStartTime", MetadataType.DateTime, null);
      WorkingDaysBefore = Table.CreateColumn ("WorkingDaysBefore", MetadataType.Int, null);
      WorkingDaysAfter = Table.CreateColumn ("WorkingDaysAfter", MetadataType.Int, null);
      WorkingMinutesBefore = Table.CreateColumn ("WorkingMinutesBefore", MetadataType.Int, null);
      WorkingMinutesAfter = Table.CreateColumn ("WorkingMinutesAfter", MetadataType.Int, null);

    }

    /// <summary>
    /// Gets an instance of the <see cref="SqlTable"/> which describes the 'CalendarRow' table.
    /// </summary>
    public SqlTable Table { get; }

    /// <summary>
    /// Gets the expression which corresponds to 'CalendarId' column.
    /// </summary>
    public ITypedExpression<SqlColumn> CalendarId { get; }

    /// <summary>
    /// Each property is assigned once in the constructor and always refers to a column of this
    /// instance's Table.
    /// </summary>
    public ITypedExpression<SqlColumn> Day { get; }
    public ITypedExpression<SqlColumn> IsBusiness { get; }
    public ITypedExpression<SqlColumn> StartTime { get; }
    public ITypedExpression<SqlColumn> EndTime { get; }
    public ITypedExpression<SqlColumn> NextStartTime { get; }
    public ITypedExpression<SqlColumn> WorkingDaysBefore { get; }
    public ITypedExpression<SqlColumn> WorkingDaysAfter { get; }
    public ITypedExpression<SqlColumn> WorkingMinutesBefore { get; }
    public ITypedExpression<SqlColumn> WorkingMinutesAfter { get; }
  }
}
