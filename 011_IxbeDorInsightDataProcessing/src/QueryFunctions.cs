/*
 * Holds the function names that queries use as string constants and derives two facts from a name.
 * GetResultType first looks the name up in the aggregation table and otherwise chooses a result
 * type from a switch, for some functions taking it from the argument types.
 * IsAppropriateArgumentCount checks an argument count against the fixed arity of each known
 * function. Both methods compare names exactly and case-sensitively, so "sum" matches nothing and
 * yields null. NewId and GetGuid share the same string, so any rule written for GetGuid also
 * applies to NewId.
 */
namespace IxbeDor.Insight.DataProcessing
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;

  using IxbeDor.Insight.Common;

  /// <summary>Agg query functions.</summary>
  public static class QueryFunctions
  {
    /// <summary>Ceil query function.</summary>
    public const string Ceil = "CEIL";

    /// <summary>Floor query function.</summary>
    public const string Floor = "FLOOR";

    /// <summary>Mod query function.</summary>
    public const string Mod = "MOD";

    /// <summary>Sqrt query function.</summary>
    public const string Sqrt = "SQRT";

    /// <summary>Power query function.</summary>
    public const string Power = "POWER";

    /// <summary>Round query function.</summary>
    public const string Round = "ROUND";

    /// <summary>Sum query function.</summary>
    public const string Sum = "SUM";

    /// <summary>Avg query function.</summary>
    public const string Avg = "AVG";

    /// <summary>Abs query function.</summary>
    public const string Abs = "ABS";

    /// <summary>Count query function.</summary>
    public const string Count = "COUNT";

    /// <summary>CountAll query function.</summary>
    public const string CountAll = "COUNT(*)";

    /// <summary>CountDistinct query function.</summary>
    public const string CountDistinct = "COUNT_UNIQUE";

    /// <summary>Min query function.</summary>
    public const string Min = "MIN";

    /// <summary>Max query function.</summary>
    public const string Max = "MAX";

    /// <summary>StdDev query function.</summary>
    public const string StdDev = "STDEV";

    /// <summary>NewId query function.</summary>
    public const string NewId = "GETGUID";

    /// <summary>IsNull query function.</summary>
    public const string IsNull = "ISNULL";

    /// <summary>Nvl query function.</summary>
    public const string Nvl = "NVL";

    /// <summary>NullIf query function.</summary>
    public const string NullIf = "NULLIF";

    /// <summary>ConvertToString function.</summary>
    public const string ConvertToString = "TO_CHAR";

    /// <summary>ConvertToDate function.</summary>
    public const string ConvertToDate = "TO_DATE";

    /// <summary>ConvertToInt function.</summary>
    public const string ConvertToInt = "TO_INT";

    /// <summary>ConvertToFloat function.</summary>
    public const string ConvertToFloat = "TO_FLOAT";

    /// <summary>Coalesce function.</summary>
    public const string Coalesce = "COALESCE";

    /// <summary>To Lower function.</summary>
    public const string ToLower = "LOWER";

    /// <summary>To Upper function.</summary>
    public const string ToUpper = "UPPER";

    /// <summary>Concat function.</summary>
    public const string Concat = "CONCAT";

    /// <summary>Replace function.</summary>
    public const string Replace = "REPLACE";

    /// <summary>RowNumber function.</summary>
    public const string RowNumber = "ROW_NUMBER";

    /// <summary>Rank function.</summary>
    public const string Rank = "RANK";

    /// <summary>DenseRank function.</summary>
    public const string DenseRank = "DENSE_RANK";

    /// <summary>NTile function.</summary>
    public const string NTile = "NTILE";

    /// <summary>PercentileDisc function.</summary>
    public const string PercentileDisc = "PERCENTILE_DISC";

    /// <summary>Median function.</summary>
    public const string Median = "MEDIAN";

    /// <summary>TotalMonths function.</summary>
    public const string TotalMonths = "TOTAL_MONTHS";
    
    /// <summary>TotalWeeks function.</summary>
    public const string TotalWeeks = "TOTAL_WEEKS";
    
    /// <summary>TotalSeconds function.</summary>
    public const string TotalSeconds = "TOTAL_SECONDS";

    /// <summary>AddSeconds function.</summary>
    public const string AddSeconds = "ADD_SECONDS";

    /// <summary>AddDays function.</summary>
    public const string AddDays = "ADD_DAYS";

    /// <summary>AddMonths function.</summary>
    public const string AddMonths = "ADD_MONTHS";

    /// <summary>DateDiff function.</summary>
    public const string DateDiff = "DATE_DIFF";

    /// <summary>DateDiffInDays function.</summary>
    public const string DateDiffInDays = "DATEDIFF_IN_DAYS";

    /// <summary>DateDiffInSeconds function.</summary>
    public const string DateDiffInSeconds = "DATEDIFF_IN_SECONDS";
    
    /// <summary>CurrentDateTime function.</summary>
    public const string CurrentDateTime = "CURRENT_DATETIME";

    /// <summary>CurrentUtcDateTime function.</summary>
    public const string CurrentUtcDateTime = "CURRENT_UTC_DATETIME";

    /// <summary>YearStart function.</summary>
    public const string YearStart = "YEAR_START";

    /// <summary>YearStartFinancial function.</summary>
    public const string YearStartFinancial = "FINANCIAL_YEAR_START";

    /// <summary>QuarterStart function.</summary>
    public const string QuarterStart = "QUARTER_START";

    /// <summary>QuarterStartFinancial function.</summary>
    public const string QuarterStartFinancial = "FINANCIAL_QUARTER_START";

    /// <summary>MonthStart function.</summary>
    public const string MonthStart = "MONTH_START";

    /// <summary>WeekStartSunday function.</summary>
    public const string WeekStartSunday = "WEEK_START_SUNDAY";

    /// <summary>WeekStartMonday function.</summary>
    public const string WeekStartMonday = "WEEK_START_MONDAY";

    /// <summary>WeekStartTuesday function.</summary>
    public const string WeekStartTuesday = "WEEK_START_TUESDAY";

    /// <summary>WeekStartWednesday function.</summary>
    public const string WeekStartWednesday = "WEEK_START_WEDNESDAY";

    /// <summary>WeekStartThursday function.</summary>
    public const string WeekStartThursday = "WEEK_START_THURSDAY";

    /// <summary>WeekStartFriday function.</summary>
    public const string WeekStartFriday = "WEEK_START_FRIDAY";

    /// <summary>WeekStartSaturday function.</summary>
    public const string WeekStartSaturday = "WEEK_START_SATURDAY";
    
    /// <summary>DayStart function.</summary>
    public const string DayStart = "DAY_START";
    
    /// <summary>HourStart function.</summary>
    public const string HourStart = "HOUR_START";
    
    /// <summary>MinuteStart function.</summary>
    public const string MinuteStart = "MINUTE_START";
    
    /// <summary>SecondStart function.</summary>
    public const string SecondStart = "SECOND_START";

    /// <summary>SpatialTypeIntersects function.</summary>
    public const string SpatialTypeIntersects = "Geometry_Intersects";

    /// <summary>SpatialTypeNotIntersects function.</summary>
    public const string SpatialTypeNotIntersects = "Geometry_Not_Intersects";

    /// <summary>SpatialTypeFromText function.</summary>
    public const string SpatialTypeFromText = "Geometry_FromText";

    /// <summary>SpatialTypeFromBinary function.</summary>
    public const string SpatialTypeFromBinary = "Geometry_FromBinary";

    /// <summary>SpatialTypePoint function.</summary>
    public const string SpatialTypePoint = "Geometry_Point";

    /// <summary>SpatialTypeAsBinary function.</summary>
    public const string SpatialTypeAsBinary = "Geometry_AsBinary";

    /// <summary>Trim Function.</summary>
    public const string Trim = "TRIM";

    /// <summary>RightTrim Function.</summary>
    public const string RightTrim = "RTRIM";

    /// <summary>LeftTrim Function.</summary>
    public const string LeftTrim = "LTRIM";

    /// <summary>PositionOfSubstring Function.</summary>
    public const string PositionOfSubstring = "POSITION_OF_SUBSTRING";

    /// <summary>Length Function.</summary>
    public const string Length = "LENGTH";

    /// <summary>Datepart Function.</summary>
    public const string Datepart = "DATEPART";

    /// <summary>Convert Function.</summary>
    public const string Convert = "CONVERT";
    
    /// <summary>Trunc Function.</summary>
    public const string Trunc = "TRUNC";

    /// <summary>InStr Function.</summary>
    public const string InStr = "INSTR";
    
    /// <summary>Right Function.</summary>
    public const string Right = "RIGHT";
    
    /// <summary>Substr Function.</summary>
    public const string Substr = "SUBSTR";
    
    /// <summary>ReplaceNullWith Function.</summary>
    public const string ReplaceNullWith = "REPLACE_NULL_WITH";
    
    /// <summary>Contains Function.</summary>
    public const string Contains = "CONTAINS";
    
    /// <summary>Exists Function.</summary>
    public const string Exists = "EXISTS";
    
    /// <summary>Like Function.</summary>
    public const string Like = "LIKE";

    /// <summary>Left Function.</summary>
    public const string Left = "LEFT";
    
    /// <summary>BitwiseAnd Function.</summary>
    public const string BitwiseAnd = "BITWISE_AND";
    
    /// <summary>BitwiseOr Function.</summary>
    public const string BitwiseOr = "BITWISE_OR";

    /// <summary>BitwiseXor Function.</summary>
    public const string BitwiseXor = "BITWISE_XOR";

    /// <summary> Function that checks if given value is not null.</summary>
    public const string IsNotNull = "IS NOT NULL";

    /// <summary>Checks if given value is a match to specified searching pattern.</summary>
    public const string LikePredicate = "LIKE_PREDICATE";

    /// <summary>Function that checks for row exist in table.</summary>
    public const string NotExist = "NOTEXIST";
    
    /// <summary>DayToChar Function.</summary>
    public const string DayToChar = "DAY_TO_CHAR";
    
    /// <summary>YearsDatepart Function.</summary>
    public const string YearsDatepart = "YEARS_DATEPART";
    
    /// <summary>MonthsDatepart Function.</summary>
    public const string MonthsDatepart = "MONTHS_DATEPART";
    
    /// <summary>SecondsDatepart Function.</summary>
    public const string SecondsDatepart = "SECONDS_DATEPART";
    
    /// <summary>DateAdd Function.</summary>
    public const string DateAdd = "DATEADD";
    
    /// <summary>DateDiffInMinutes Function.</summary>
    public const string DateDiffInMinutes = "DATEDIFF_IN_MINUTES";

    /// <summary>DayOfWeekToChar Function.</summary>
    public const string DayOfWeekToChar = "DAY_OF_WEEK_TO_CHAR";

    /// <summary>GetYear Function.</summary>
    public const string GetYear = "GET_YEAR";

    /// <summary>GetMonth Function.</summary>
    public const string GetMonth = "GET_MONTH";

    /// <summary>GetDay Function.</summary>
    public const string GetDay = "GET_DAY";

    /// <summary>GetHour Function.</summary>
    public const string GetHour = "GET_HOUR";

    /// <summary>GetMinute Function.</summary>
    public const string GetMinute = "GET_MINUTE";

    /// <summary>GetSecond Function.</summary>
    public const string GetSecond = "GET_SECOND";
    
    /// <summary>MonthToChar Function.</summary>
    public const string MonthToChar = "MONTH_TO_CHAR";
  
    /// <summary>Weekday Function.</summary>
    public const string Weekday = "WEEKDAY";

    /// <summary>WeekdayFromSunday Function.</summary>
    public const string WeekdayFromSunday = "WEEKDAY_FROM_SUNDAY";
 
    /// <summary>WeekdayInvariant Function.</summary>
    public const string WeekdayInvariant = "WEEKDAY_INVARIANT";

    /// <summary>Sysdate Function.</summary>
    public const string Sysdate = "SYSDATE";

    /// <summary>NewTime Function.</summary>
    public const string NewTime = "NEW_TIME";

    /// <summary>Cast function.</summary>
    public const string Cast = "CAST";

    /// <summary>Convert Pattern.</summary>
    public const string ToChar2 = "TO_CHAR2";

    /// <summary>Convert Pattern.</summary>
    public const string ToDate2 = "TO_DATE2";

    /// <summary>Decimal function.</summary>
    public const string ToDecimal = "TO_DECIMAL";
    
    /// <summary>TimeStamp function.</summary>
    public const string ToTimestamp = "TO_TIMESTAMP";
    
    /// <summary>DateTimeFromDateAndTime function.</summary>
    public const string DateTimeFromDateAndTime = "DATETIME_FROM_DATE_AND_TIME";

    /// <summary>GetGuid function.</summary>
    public const string GetGuid = "GETGUID";
    
    /// <summary>Count function.</summary>
    public const string Count2 = "COUNT2";
    
    /// <summary>Count function.</summary>
    public const string Count3 = "COUNT3";

    /// <summary>Concat function.</summary>
    public const string ConcatStrings = "CONCAT_STRINGS";
    
    /// <summary>Returns MetadataType of the function or null if it is meaningless.</summary>
    /// <param name="functionName">Function name as string. See <see cref="QueryFunctions"/>.</param>
    /// <param name="argumentTypes">Argument types.</param>
    /// <returns>MetadataType or null.</returns>
    public static MetadataType GetResultType(string functionName, params MetadataType[] argumentTypes)
    {
      // Passing an explicit null array reaches the other overload as null, so argument-dependent
      // functions return null. Calling with no arguments gives an empty array instead, and
      // FirstOrDefault then yields null, so ABS with no arguments also returns null.
      return QueryFunctions.GetResultType(functionName, argumentTypes?.AsEnumerable());
    }

    /// <summary>Returns MetadataType of the function or null if it is meaningless.</summary>
    /// <param name="functionName">Function name as string. See <see cref="QueryFunctions"/>.</param>
    /// <param name="argumentsTypes">Arguments types.</param>
    /// <returns>MetadataType or null.</returns>
    public static MetadataType GetResultType(string functionName, IEnumerable<MetadataType> argumentsTypes)
    {
      // An empty name is rejected exactly like a null name, with ArgumentNullException.
      if (string.IsNullOrEmpty(functionName))
      {
        throw new ArgumentNullException("functionName");
      }

      // Aggregations are resolved before the switch, so a name in the aggregation table never
      // reaches the cases below.
      if (QueryFunctions.AggregationsResultTypes.TryGetValue(functionName, out MetadataType aggResultType))
      {
        // A null entry in the table means the type follows the first argument, made nullable. For
        // example, SUM over a non-nullable Int gives a nullable Int. COUNT always gives Int,
        // whatever its arguments are.
        return aggResultType ?? argumentsTypes?.FirstOrDefault()?.WithIsNullable(true);
      }

      // Names that match no case fall to the default and return null. This includes defined
      // constants such as DATEADD, DATE_DIFF, WEEKDAY, TO_TIMESTAMP, DATETIME_FROM_DATE_AND_TIME
      // and PERCENTILE_DISC.
      switch (functionName)
      {
      // Text-producing functions return a nullable string whatever their argument types are.
      case Concat:
      case ConcatStrings:
      case MonthToChar:
      case Left:
      case LeftTrim:
      case Replace:
      case Right:
      case RightTrim:
      case SpatialTypeFromBinary:
      case SpatialTypePoint:
      case Substr:
      case ToLower:
      case ToUpper:
      case Trim:
      case ConvertToString:
      case DayOfWeekToChar:
      case DayToChar:
      case ToChar2:
        return MetadataType.NullableString;

      // Date differences, date parts, positions, lengths and ranking functions all report a
      // nullable Int here.
      case DateDiffInDays:
      case DateDiffInMinutes:
      case DateDiffInSeconds:
      case Datepart:
      case DenseRank:
      case GetDay:
      case GetHour:
      case GetMinute:
      case GetMonth:
      case GetSecond:
      case GetYear:
      case InStr:
      case Length:
      case MonthsDatepart:
      case NTile:
      case PositionOfSubstring:
      case Rank:
      case RowNumber:
      case SecondsDatepart:
      case ConvertToInt:
      case WeekdayFromSunday:
      case WeekdayInvariant:
      case YearsDatepart:
        return MetadataType.NullableInt;

      // The bitwise functions report a non-nullable Int even when their arguments are nullable.
      case BitwiseAnd:
      case BitwiseOr:
      case BitwiseXor:
        return MetadataType.Int;

      // Power, square root, decimal and float conversion, and truncation all report a nullable
      // float, whatever their argument types.
      case Power:
      case Sqrt:
      case ToDecimal:
      case ConvertToFloat:
      case Trunc:
        return MetadataType.NullableFloat;

      // The current-time functions take no arguments and report a non-nullable DateTime.
      case CurrentDateTime:
      case CurrentUtcDateTime:
        return MetadataType.DateTime;

      // Date arithmetic, period-start functions and date conversions all report a nullable
      // DateTime.
      case AddDays:
      case AddMonths:
      case AddSeconds:
      case DayStart:
      case HourStart:
      case MinuteStart:
      case MonthStart:
      case NewTime:
      case QuarterStart:
      case QuarterStartFinancial:
      case SecondStart:
      case Sysdate:
      case ConvertToDate:
      case ToDate2:
      case WeekStartFriday:
      case WeekStartMonday:
      case WeekStartSaturday:
      case WeekStartSunday:
      case WeekStartThursday:
      case WeekStartTuesday:
      case WeekStartWednesday:
      case YearStart:
      case YearStartFinancial:
        return MetadataType.NullableDateTime;

      // Predicates report a non-nullable Bool.
      case Contains:
      case Exists:
      case IsNotNull:
      case Like:
      case LikePredicate:
      case NotExist:
      case SpatialTypeIntersects:
      case SpatialTypeNotIntersects:
        return MetadataType.Bool;

      // Converting geometry to binary and parsing geometry from text both report nullable binary.
      // Geometry from binary is grouped with the string functions above.
      case SpatialTypeAsBinary:
      case SpatialTypeFromText:
        return MetadataType.NullableBinary;

      // Because NewId has the same string value, NewId also resolves to Guid through this case.
      case GetGuid:
        return MetadataType.Guid;

      // The numeric functions keep the first argument's type exactly, nullability included. ROUND
      // on a non-nullable Float gives a non-nullable Float.
      case Abs:
      case Ceil:
      case Floor:
      case Mod:
      case Round:
        // A null argument sequence gives null rather than failing on FirstOrDefault.
        if (argumentsTypes == null)
        {
          return null;
        }

        return argumentsTypes.FirstOrDefault();

      // NULLIF takes its type from the first argument and always makes it nullable, because the
      // function can produce null.
      case NullIf:
        if (argumentsTypes == null)
        {
          return null;
        }

        return argumentsTypes.FirstOrDefault()?.WithIsNullable(true);

      // These functions take the type from the last argument, made nullable. COALESCE(Int, Float)
      // therefore gives a nullable Float, and CAST(value, target) gives the target type.
      case Cast:
      case Coalesce:
      case Convert:
      case IsNull:
      case Nvl:
      case ReplaceNullWith:
        if (argumentsTypes == null)
        {
          return null;
        }

        return argumentsTypes.LastOrDefault()?.WithIsNullable(true);

      default:
        return null;
      }
    }

    /// <summary>Verifies if argumetCount is correct to aggregation function.</summary>
    /// <param name="functionName">Function name as string. See <see cref="QueryFunctions" />.</param>
    /// <param name="argumentCount">Count of arguments.</param>
    /// <returns><c>true</c> if match, <c>false</c> if mismatch, <c>null</c> if function unknown.</returns>
    public static bool? IsAppropriateArgumentCount(string functionName, int argumentCount)
    {
      // As in GetResultType, an empty name throws ArgumentNullException.
      if (string.IsNullOrEmpty(functionName))
      {
        throw new ArgumentNullException("functionName");
      }

      // A name not listed in any case, such as MEDIAN, WEEKDAY, COUNT2, COUNT3 or PERCENTILE_DISC,
      // falls through to null, which means unknown rather than mismatch.
      switch (functionName)
      {
      // Functions that take no arguments. COUNT(*) is distinct from COUNT, which takes one
      // argument, and NewId is covered through the shared GetGuid value.
      case CountAll:
      case CurrentDateTime:
      case CurrentUtcDateTime:
      case DenseRank:
      case GetGuid:
      case NewTime:
      case Rank:
      case RowNumber:
      case Sysdate:
        return argumentCount == 0;

      // Single-argument functions. A count of 0 or 2 returns false, not null.
      case Abs:
      case Avg:
      case Ceil:
      case CountDistinct:
      case Count:
      case DayOfWeekToChar:
      case DayStart:
      case DayToChar:
      case Exists:
      case Floor:
      case GetDay:
      case GetHour:
      case GetMinute:
      case GetMonth:
      case GetSecond:
      case GetYear:
      case HourStart:
      case IsNotNull:
      case LeftTrim:
      case Length:
      case Like:
      case Max:
      case Min:
      case MinuteStart:
      case MonthsDatepart:
      case MonthStart:
      case MonthToChar:
      case NotExist:
      case NTile:
      case QuarterStart:
      case RightTrim:
      case SecondsDatepart:
      case SecondStart:
      case SpatialTypeAsBinary:
      case SpatialTypeFromBinary:
      case SpatialTypeFromText:
      case Sqrt:
      case StdDev:
      case Sum:
      case ConvertToDate:
      case ToDecimal:
      case ConvertToFloat:
      case ConvertToInt:
      case ToLower:
      case ToTimestamp:
      case ToUpper:
      case Trim:
      case ConvertToString:
      case WeekdayFromSunday:
      case WeekdayInvariant:
      case WeekStartFriday:
      case WeekStartMonday:
      case WeekStartSaturday:
      case WeekStartSunday:
      case WeekStartThursday:
      case WeekStartTuesday:
      case WeekStartWednesday:
      case YearsDatepart:
      case YearStart:
        return argumentCount == 1;

      // Two-argument functions. ROUND requires exactly two arguments here, so ROUND(x) is a
      // mismatch.
      case AddDays:
      case AddMonths:
      case AddSeconds:
      case BitwiseAnd:
      case BitwiseOr:
      case BitwiseXor:
      case Cast:
      case Contains:
      case Convert:
      case DateDiffInDays:
      case DateDiffInMinutes:
      case DateDiffInSeconds:
      case Datepart:
      case DateTimeFromDateAndTime:
      case InStr:
      case IsNull:
      case Left:
      case LikePredicate:
      case Mod:
      case NullIf:
      case Nvl:
      case Power:
      case QuarterStartFinancial:
      case ReplaceNullWith:
      case Right:
      case Round:
      case SpatialTypeIntersects:
      case SpatialTypeNotIntersects:
      case SpatialTypePoint:
      case ToChar2:
      case ToDate2:
      case Trunc:
      case YearStartFinancial:
        return argumentCount == 2;

      // Three-argument functions.
      case DateAdd:
      case DateDiff:
      case PositionOfSubstring:
      case Replace:
      case Substr:
        return argumentCount == 3;

      // COALESCE accepts any positive count, so a single argument passes, while 0 and negative
      // counts fail.
      case Coalesce:
        return argumentCount > 0;

      // Concatenation needs at least two arguments. Three passes and one fails.
      case Concat:
      case ConcatStrings:
        return argumentCount >= 2;
      }

      return null;
    }

    /// <summary>
    /// Each aggregation name is mapped to a fixed result type, or to null when the type follows the
    /// first argument. The keys are compile-time constants except the literal "Percentile", and the
    /// dictionary is exposed only through a read-only wrapper so the shared table cannot be changed
    /// through it.
    /// </summary>
    private static ReadOnlyDictionary<string, MetadataType> AggregationsResultTypes { get; } = new Dictionary<string, MetadataType>
    {
      { Count, MetadataType.Int },
      { CountDistinct, MetadataType.Int },
      { CountAll, MetadataType.Int },
      { Count2, MetadataType.Int },
      { Count3, MetadataType.Int },
      { Avg, MetadataType.NullableFloat },
      { StdDev, MetadataType.NullableFloat },
      { Median, MetadataType.NullableFloat },
      { Min, null },
      { Max, null },
      { Sum, null },
      { "Percentile", null }
    }.AsReadOnly();
  }
}
