using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore
{
  public static class DbStringName
  {
    #region Instance Fields

    private const int MaxMsSqlLength = 128;
    /// <summary>
    /// The limit is 116 minus the one character reserved for the leading '#'. Using 115 for every
    /// MS SQL name lets any generated name also serve as a local temporary table name.
    /// </summary>
    private const int MaxMsSqlLocalTemporaryTableLength = 115; // Local temporary tables must not be longer (+ 1 reserved for # char)
    private const int MaxOracleLength = 30;
    private const int MaxMySqlLength = 64;

    /// <summary>
    /// The MS SQL entry is Math.Min(128, 115) = 115. Only these three database types have limits;
    /// any other type is unknown to both GetMaxLength overloads.
    /// </summary>
    private static readonly IReadOnlyDictionary<EDatabaseType, int> MaxNameLengths = new Dictionary<EDatabaseType, int>
    {
      {EDatabaseType.MS_SQL_Server, Math.Min(MaxMsSqlLength, MaxMsSqlLocalTemporaryTableLength)},
      {EDatabaseType.Oracle, MaxOracleLength},
      {EDatabaseType.MySql5, MaxMySqlLength}
    }.AsReadOnly();

    /// <summary>
    /// Regular expression, which matched names to escapes
    /// </summary>
    private static readonly Regex EscapeRegex = new Regex(@"[^\w-]+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets <see cref="StringComparer.OrdinalIgnoreCase" />.
    /// </summary>
    /// <value><see cref="StringComparer.OrdinalIgnoreCase" />.</value>
    /// <remarks>This StringComparer is used for all names in this assembly.</remarks>
    public static StringComparer Comparer => StringComparer.OrdinalIgnoreCase;

    /// <summary>
    /// This is the smallest known limit, min(115, 30, 64) = 30, so a name of this length fits every
    /// supported database.
    /// </summary>
    public static int GenericMaxNameLength { get; } = MaxNameLengths.Values.Min();

    /// <summary>
    /// returns Max Length based on EDatabaseType
    /// </summary>
    /// <returns>Length of Max Charachters for a given Database Type</returns>
    /// <exception cref="ArgumentOutOfRangeException">databaseType</exception>
    public static int GetMaxLength(EDatabaseType databaseType)
    {
      // Unlike the nullable overload, this one throws for a database type that has no entry
      // instead of falling back.
      if (!MaxNameLengths.TryGetValue(databaseType, out var result))
        throw new ArgumentOutOfRangeException(nameof(databaseType), databaseType, string.Empty);

      return result;
    }

    /// <summary>
    /// Gets the maximum length of the name.
    /// </summary>
    /// <param name="databaseType">The database type.</param>
    /// <returns>System.Int32.</returns>
    public static int GetMaxLength(EDatabaseType? databaseType)
    {
      // A null or unlisted database type falls back to GenericMaxNameLength (30), the limit every
      // supported database accepts.
      return !databaseType.HasValue || !MaxNameLengths.TryGetValue(databaseType.Value, out var nameLength)
        ? GenericMaxNameLength
        : nameLength;
    }

    #endregion

    #region Instance Methods

    /// <summary>
    /// Each run of characters other than letters, digits, underscore and hyphen becomes one
    /// separator. With "_" as separator, "Sales Total %" becomes "Sales_Total_". With no separator
    /// the runs are simply removed. A null name makes Regex.Replace throw.
    /// </summary>
    public static string Escape(string name, string separator = null)
    {
      return EscapeRegex.Replace(name, separator ?? string.Empty);
    }

    /// <summary>
    /// Creates new NameGenerator object.
    /// </summary>
    public static NameGenerator CreateNameGenerator(string prefix = null, string suffix = null, string separator = null,
      int minLength = 0, EDatabaseType? databaseType = null, int startIndex = 1, bool applyIndexToFirst = false)
    {
      // Names are escaped with no separator, and indexes are rendered through LongNameFormatter.
      // Comparison is case-insensitive, so names differing only in case count as duplicates.
      return new NameGenerator(
        prefix,
        suffix,
        separator,
        minLength,
        GetMaxLength(databaseType),
        startIndex,
        applyIndexToFirst,
        name => Escape(name),
        index => LongNameFormatter.ToString(index),
        Comparer);
    }

    public static UniqueDbNameGenerator CreateUniqueDbNameGenerator(string separator = null, int minLength = 0)
    {
      return new UniqueDbNameGenerator(separator, minLength);
    }

    public static string MakeName(string name, string index = null, string separator = null, int? minLength = null,
      EDatabaseType? databaseType = null)
    {
      return NameGenerator.MakeName(name, index, separator, minLength, GetMaxLength(databaseType));
    }

    #endregion
  }
}
