/*
 * Adds logging helpers for SQL queries, timings, memory use, exceptions and calculation
 * statistics, plus a fluent LogBuilder API that renders named values, collections and dictionaries
 * into indented text. Query printers render SQL with an aligned parameter block, and queries
 * wrapped by WrapQueryForLogging can show a different SQL text in the log while still executing
 * the original. Buffered LogWriter instances carry request parameters and an error flag in their
 * Data dictionary. ApplyTo later reads those entries and the named timers into a
 * CalculationStatistics object. The LogBuilder helpers share one formatting path (FormatValue,
 * IndentText, Append), so null, empty and indentation rules are the same everywhere.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
	public static class LogExtensions
	{
		/// <summary>
		/// Timer names used with StartStopwatch or Execute; ApplyTo reads these four names back
		/// with GetTimerValue to fill CalculationStatistics.
		/// </summary>
		public const string QueryExecutionTimer = "QueryExecution::Execution";

		public const string QueryReadingTimer = "QueryExecution::Reading";

		public const string DataProcessingTimer = "DataProcessing";

		public const string TotalCalculationTimer = "CalculationStatistics::Total";

		/// <summary>
		/// Keys into LogWriter.Data; SetParameters, SetIsErrorOccurred, IsErrorOccurred and ApplyTo
		/// use string literals with these same values.
		/// </summary>
		private const string ParametersDataKey = "LogExtensions::Parameters";

		private const string IsErrorOccurredDataKey = "LogExtensions::IsErrorOccurred";

		/// <summary>
		/// Chooses the SQL to log: a LogSqlQuery whose factory produced a non-null query logs that
		/// query, and anything else logs itself. The out flag tells the caller which one was used.
		/// </summary>
		private static string GetQueryString(ISqlQuery query, ConnectionInformation connectionInformation, out bool custom)
		{
			if (query == null)
			{
				throw new ArgumentNullException(nameof(query));
			}
			LogSqlQuery logSqlQuery = query as LogSqlQuery;
			custom = (logSqlQuery != null && logSqlQuery.HasCustomQuery);
			return (custom ? logSqlQuery.GetLogQuery() : query).GetSql(connectionInformation).Trim();
		}

		public static void PrintQuery(this LogWriter log, ISqlQuery query, ConnectionInformation connectionInformation, string? prolog = null, params object[] args)
		{
			if (query == null)
			{
				throw new ArgumentNullException(nameof(query));
			}
			if (log.IsEnabled())
			{
				bool custom;
				string queryString = GetQueryString(query, connectionInformation, out custom);
				// The note is only added when the logged SQL differs from the executed SQL, so a
				// reader knows the text is partial.
				string arg = custom ? (Environment.NewLine + "(The filter for this query is too long. Only a part of it will be logged.)") : null;
				// Parameters always come from the executed query, because LogSqlQuery forwards
				// GetParameters to the original even when the SQL text is substituted.
				List<SqlParam> parameters = query.GetParameters();
				if (parameters.Any())
				{
					queryString = queryString + Environment.NewLine + GetParametersString(parameters);
				}
				log.Print("/* {1} [{2}]{3}: */{0}{4}", Environment.NewLine, (!string.IsNullOrEmpty(prolog)) ? string.Format(prolog, args) : "Query", connectionInformation, arg, queryString);
			}
		}

		/// <summary>
		/// Bulk inserts are summarised rather than dumped. Only the row count, target table and
		/// masked connection string are printed, and only at info level.
		/// </summary>
		public static void PrintQuery(this LogWriter log, SqlFastInsert query, ConnectionInformation connectionInformation, string? prolog = null, params object[] args)
		{
			if (query == null)
			{
				throw new ArgumentNullException(nameof(query));
			}
			if (log.IsInfoEnabled())
			{
				// A null Rows collection is reported as 0 rows instead of throwing.
				int count = query.Rows?.Count ?? 0;
				SqlQueryEnvironment environment = new SqlQueryEnvironment(connectionInformation, false);
				string sql = query.Table.GetSql(environment);
				string securedConnectionString = SecureConnectionString(connectionInformation);
				log.Print($"/* Performing bulk insert {count} row(s) into table \"{sql}\" with connection \"{securedConnectionString}\" */");
			}
		}

		public static void PrintQueryParameters(this LogWriter log, ISqlQuery query, ConnectionInformation connectionInformation)
		{
			if (query == null)
			{
				throw new ArgumentNullException(nameof(query));
			}
			if (log.IsEnabled())
			{
				List<SqlParam> parameters = query.GetParameters();
				log.PrintQueryParameters(parameters);
			}
		}

		public static void PrintQueryParameters(this LogWriter log, ICollection<SqlParam> parameters)
		{
			// A null or empty parameter collection prints nothing, so callers need not check
			// first.
			if (log.IsEnabled() && parameters != null && parameters.Any())
			{
				string parametersString = GetParametersString(parameters);
				log.Print(parametersString);
			}
		}

		/// <summary>
		/// Wraps a fixed query in a factory. Passing null gives a wrapper with no custom query, so
		/// the original SQL is logged.
		/// </summary>
		public static ISqlQuery WrapQueryForLogging(this ISqlQuery query, ISqlQuery log)
		{
			return query.WrapQueryForLogging(() => log);
		}

		public static ISqlQuery WrapQueryForLogging(this ISqlQuery query, Func<ISqlQuery> log)
		{
			return new LogSqlQuery(query, log);
		}

		/// <summary>
		/// Returns null when logging is disabled; a using block accepts null and then skips
		/// disposal, so callers need no check. The timer is already started when returned.
		/// </summary>
		public static TimerLogging? StartStopwatch(this LogWriter log, string prolog, string? timerName = null)
		{
			if (!log.IsEnabled())
			{
				return null;
			}
			TimerLogging timerLogging = new TimerLogging(log, prolog, null, timerName);
			timerLogging.Start();
			return timerLogging;
		}

		public static StopwatchLogger StartStopwatch(this LogWriter log, string format, params object[] args)
		{
			// Times a block into the log under the formatted prolog; nothing when logging is off.
			return log.IsEnabled() ? new StopwatchLogger(message => log.Print(message), string.Format(format, args)) : StopwatchLogger.Empty;
		}

		/// <summary>
		/// Measures managed-heap growth across a using scope. GC.GetTotalMemory(true) forces a
		/// collection at both ends so garbage does not inflate the delta, and the delta can be
		/// negative. The title is formatted only at dispose time.
		/// </summary>
		public static DisposableValue MemoryUsage(this LogWriter log, string title, params object[] args)
		{
			if (!log.IsEnabled())
			{
				return Disposable.Empty;
			}
			long memoryBefore = GC.GetTotalMemory(true);
			return Disposable.Create(delegate
			{
				long memoryDelta = GC.GetTotalMemory(true) - memoryBefore;
				string t = string.Format(title, args);
				string arg = FileSizeFormatProvider.Base1000.Format(memoryDelta, null);
				log.Print("Memory usage for {0}: {1}", t, arg);
			});
		}

		public static void PrintOperationTime(this LogWriter log, Stopwatch? stopwatch, string prolog, params object[] args)
		{
			// A null stopwatch yields a null TimeSpan, which the overload below ignores.
			log.PrintOperationTime(stopwatch?.Elapsed, prolog, args);
		}

		public static void PrintOperationTime(this LogWriter log, TimeSpan? value, string prolog, params object[] args)
		{
			if (log.IsEnabled() && value.HasValue)
			{
				string arg = LogWriter.FormatMessage(prolog, args);
				log.Print($"/* {arg} Completed Timing: {value.Value} */");
			}
		}

		/// <summary>
		/// Times one call: the stopwatch scope, which may be null when logging is off, is disposed
		/// whether method returns or throws, and method's result is passed through unchanged.
		/// </summary>
		public static T Execute<T>(this LogWriter? log, Func<T> method, string prolog, string? timerName = null)
		{
			if (method == null)
			{
				throw new ArgumentNullException(nameof(method));
			}
			using (StartStopwatch(log, prolog, timerName))
			{
				return method();
			}
		}

		public static void PrintComponentException(this LogWriter? log, Exception exception, object? component, bool setIsErrorOccurred = true)
		{
			// In exceptions-only mode, unbuffered and below info level, the component name is the
			// only context printed, so it is added to the message; otherwise the exception is
			// printed without extra text.
			if (log?.LogOnlyExceptions == true && !log.IsInfoEnabled() && !log.IsBuffered())
			{
				log.PrintException(exception, $"Exception in calculating component \"{component}\".");
			}
			else
			{
				log.PrintException(exception, null);
			}
			// The flag only sticks on buffered logs; see SetIsErrorOccurred.
			if (setIsErrorOccurred)
			{
				log.SetIsErrorOccurred();
			}
		}

		/// <summary>
		/// Masks the password before a connection string is logged. Keys whose value equals the
		/// parsed Password are looked up in the raw string, and exactly one match is replaced with
		/// "*secured*". A null input gives an empty string, and a string without a Password entry
		/// is returned unchanged.
		/// </summary>
		public static string SecureConnectionString(this ConnectionInformation? input)
		{
			if (input == null)
			{
				return string.Empty;
			}
			Dictionary<string, string> connectionParameters = DBManager.ParseConnectionString(input);
			if (connectionParameters.TryGetValue("Password", out string value))
			{
				// Values are compared after trimming, and an empty value only matches another
				// empty value. Non-string entries reach here as null and count as empty.
				Func<string?, string?, bool> equals = (string? x, string? y) => (!string.IsNullOrEmpty(x)) ? (!string.IsNullOrEmpty(y) && string.Equals(x.Trim(), y.Trim())) : string.IsNullOrEmpty(y);
				DbConnectionStringBuilder dbConnectionStringBuilder = new DbConnectionStringBuilder();
				dbConnectionStringBuilder.ConnectionString = input.ConnectionString;
				List<string?> passwordKeys = (from entry in dbConnectionStringBuilder.Cast<KeyValuePair<string, object>>()
					where @equals(entry.Value as string, value)
					select entry.Key).ToList();
				// When several keys share the password's value (for example a user name equal to
				// the password), the builder cannot tell which one to mask, so the string is
				// rebuilt from the parsed parameters instead.
				if (passwordKeys.Count > 1)
				{
					return DBManager.ConstructConnectionString(input, connectionParameters, true);
				}
				if (passwordKeys.Any())
				{
					// Reserialising through the builder may normalise spacing or quoting compared
					// with the input string.
					dbConnectionStringBuilder[passwordKeys[0]] = "*secured*";
					return dbConnectionStringBuilder.ToString();
				}
			}
			return input.ConnectionString;
		}

		private static string GetParametersString(ICollection<SqlParam> parameters)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}
			if (!parameters.Any())
			{
				return string.Empty;
			}
			// Names are right-aligned to the longest one. With "@a" and "@long" the width is 5,
			// giving "     @a = ..." and "  @long = ...".
			int alignment = parameters.Max((SqlParam item) => item.Name.Length);
			string format = "  {0," + alignment + "} = {1} : ({2})";
			string parametersText = string.Join(Environment.NewLine, from item in parameters
				select string.Format(format, item.Name, LogWriter.AsString(item.Value), item.Type));
			return $"/* Parameters:{Environment.NewLine}{parametersText} */";
		}

		private static bool IsDefault<T>(T value)
		{
			return EqualityComparer<T>.Default.Equals(value, default(T));
		}

		private static string FormatValue<T>(this LogBuilder builder, T value, Func<T, string>? formatter = null)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}
			// Precedence: explicit formatter, then the builder-wide Formatter, then NullText (or
			// "<Null>") for null, then Convert.ToString with the builder's provider or the
			// invariant culture.
			string formatted = (formatter != null) ? formatter(value) : ((builder.Formatter != null) ? builder.Formatter(value) : (((object)value == null) ? builder.NullText.Or("<Null>") : Convert.ToString((object)value, builder.FormatProvider ?? CultureInfo.InvariantCulture)));
			// An empty result is shown as EmptyText or a pair of quotes, so an empty value is
			// still visible in the output.
			if (string.IsNullOrEmpty(formatted))
			{
				formatted = builder.EmptyText.Or("\"\"");
			}
			return formatted;
		}

		private static bool IsEmpty(this LogBuilder builder)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}
			return builder.Text.Length == 0;
		}

		private static string IndentText(this LogBuilder builder, int additional = 0)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}
			// Each level adds two spaces on top of Offset; for example, Offset 4, IndentCount 1
			// and additional 1 give 8 spaces. Single-line builders never indent.
			int levels = Math.Max(builder.IndentCount + additional, 0);
			if (!builder.MultiLine || (levels <= 0 && builder.Offset <= 0))
			{
				return string.Empty;
			}
			return new string(' ', builder.Offset + 2 * levels);
		}

		public static LogBuilder<TContext> WithContext<TContext>(this LogBuilder builder, TContext context)
		{
			return new LogBuilder<TContext>(builder, context);
		}

		public static string ChildPrefix(this LogBuilder builder, bool complex = false)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}
			// Complex children start on a fresh delimited, indented line; simple children are
			// wrapped in brackets, closed by ChildSuffix.
			return complex ? (builder.Delimeter + builder.IndentText()) : "[";
		}

		public static string? ChildSuffix(this LogBuilder builder, bool complex = false)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}
			return complex ? null : "]";
		}

		public static LogBuilder Append(this LogBuilder builder, string text, bool delimeted = true)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}
			// The indent is written only after existing text, so the first entry of a builder
			// starts at column zero.
			if (!builder.IsEmpty())
			{
				string value = builder.IndentText();
				builder.Text.Append(value);
			}
			builder.Text.Append(text);
			// The trailing delimiter is skipped for empty text, so an empty append leaves no blank
			// entry.
			if (delimeted && !string.IsNullOrEmpty(text))
			{
				builder.Text.Append(builder.Delimeter);
			}
			return builder;
		}

		public static LogBuilder AppendFormat(this LogBuilder builder, string format, params object[] args)
		{
			return builder.AppendFormat(true, format, args);
		}

		public static LogBuilder AppendFormat(this LogBuilder builder, bool delimeted, string format, params object[] args)
		{
			string formattedText = string.Format(format, args);
			return builder.Append(formattedText, delimeted);
		}

		public static LogBuilder AppendDelimeter(this LogBuilder builder)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}
			if (!builder.IsEmpty())
			{
				builder.Text.Append(builder.Delimeter);
			}
			return builder;
		}

		public static LogBuilder Required<T>(this LogBuilder builder, string name, T value, Func<T, string>? formatter = null)
		{
			// An empty name renders the value alone, without a "name: " label.
			string nameAndValue = (!string.IsNullOrEmpty(name) ? (name + ": ") : string.Empty) + builder.FormatValue(value, formatter);
			return builder.Append(nameAndValue, true);
		}

		public static LogBuilder Value<T>(this LogBuilder builder, string name, bool condition, T value, Func<T, string>? formatter = null)
		{
			if (!condition)
			{
				return builder;
			}
			return builder.Required(name, value, formatter);
		}

		public static LogBuilder ValueFalse(this LogBuilder builder, string name, bool value, Func<bool, string>? formatter = null)
		{
			bool condition = !value;
			return builder.Value(name, condition, value, formatter);
		}

		/// <summary>
		/// Skips the default of T, so 0, false and null references are omitted from the output.
		/// </summary>
		public static LogBuilder Value<T>(this LogBuilder builder, string name, T value, Func<T, string>? formatter = null)
		{
			bool condition = !IsDefault(value);
			return builder.Value(name, condition, value, formatter);
		}

		/// <summary>
		/// Nullable values are written only when HasValue; the formatter unwraps them so the user's
		/// formatter sees T, not T?.
		/// </summary>
		public static LogBuilder Value<T>(this LogBuilder builder, string name, T? value, Func<T, string>? formatter = null) where T : struct
		{
			bool hasValue = value.HasValue;
			return builder.Value(name, hasValue, value, (T? v) => builder.FormatValue(v.Value, formatter));
		}

		public static LogBuilder Value(this LogBuilder builder, string name, string value, Func<string, string>? formatter = null)
		{
			bool condition = !string.IsNullOrEmpty(value);
			// Null or empty strings are omitted, and strings are quoted by default so leading or
			// trailing spaces stay visible.
			return builder.Value(name, condition, value, formatter ?? ((string text) => "\"" + text + "\""));
		}

		/// <summary>
		/// The value factory runs only when condition holds, and its result still passes the
		/// default-value filter of the overload it is forwarded to.
		/// </summary>
		public static LogBuilder Value<T>(this LogBuilder builder, string name, bool condition, Func<T> value, Func<T, string>? formatter = null)
		{
			if (condition)
			{
				return builder.Value(name, value(), formatter);
			}
			return builder;
		}

		public static LogBuilder Value(this LogBuilder builder, string name, bool condition, Func<string> value, Func<string, string>? formatter = null)
		{
			if (condition)
			{
				string valueText = value();
				return builder.Value(name, valueText, formatter);
			}
			return builder;
		}

		/// <summary>
		/// Returns the count without enumerating a sequence twice: collections are counted
		/// directly, and other sequences are copied to a list that the caller must use in place of
		/// the input.
		/// </summary>
		private static int FindCount<T>(IEnumerable<T> items, out IEnumerable<T> result)
		{
			if (items is ICollection<T> collection)
			{
				result = items;
				return collection.Count;
			}
			if (items is ICollection collection2)
			{
				result = items;
				return collection2.Count;
			}
			List<T> materialized = items.ToList();
			result = materialized;
			return materialized.Count;
		}

		private static string FormatCollection<T>(this LogBuilder builder, IEnumerable<T> values, Func<T, string>? formatter = null, bool complex = false)
		{
			if (values == null)
			{
				return string.Empty;
			}
			IEnumerable<string> formattedValues = from value in values
				select builder.FormatValue(value, formatter);
			// Complex multiline output puts each item on its own line, one indent level deeper
			// than the builder, separated by ", " plus delimiter and indent. Complex single-line
			// output joins items with the delimiter inside brackets, and simple output is "[a,
			// b]".
			if (complex)
			{
				if (builder.MultiLine)
				{
					string indent = builder.IndentText(1);
					string separator = ", " + builder.Delimeter + indent;
					return builder.Delimeter + indent + string.Join(separator, formattedValues);
				}
				string separator2 = builder.Delimeter;
				return "[" + string.Join(separator2, formattedValues) + "]";
			}
			return "[" + string.Join(", ", formattedValues) + "]";
		}

		public static LogBuilder Collection<T>(this LogBuilder builder, string name, IEnumerable<T> values, Func<T, string>? formatter = null, bool complex = false)
		{
			if (values == null)
			{
				return builder;
			}
			int count = FindCount(values, out IEnumerable<T> result);
			if (count == 0)
			{
				return builder;
			}
			// For example, 1 value gives "Ids (1 item): [7]" and 3 give "Ids (3 items): [...]".
			string itemWord = (count > 1) ? "items" : "item";
			string header = $"{name} ({count} {itemWord}): ";
			string items = builder.FormatCollection(result, formatter, complex);
			if (complex)
			{
				return builder.Append(header + items);
			}
			return builder.Append(header + items);
		}

		public static LogBuilder Dictionary<TKey, TValue>(this LogBuilder builder, string name, IEnumerable<KeyValuePair<TKey, TValue>> values, Func<KeyValuePair<TKey, TValue>, string> formatter)
		{
			if (values == null)
			{
				return builder;
			}
			int count = FindCount(values, out IEnumerable<KeyValuePair<TKey, TValue>> entries);
			if (count == 0)
			{
				return builder;
			}
			bool multiLine = builder.MultiLine;
			// A single entry stays on the header line. The delimited flag follows MultiLine, so a
			// trailing delimiter is written only for multiline builders.
			if (count == 1)
			{
				KeyValuePair<TKey, TValue> value = entries.Single();
				string formatted = builder.FormatValue(value, formatter);
				return builder.AppendFormat(multiLine, "{0} (1 item): {1}", name, formatted);
			}
			builder.AppendFormat(multiLine, "{0} ({1} items): ", name, count);
			// Entries are appended while the scope from Indent() is open, and the scope is closed
			// on return.
			using (builder.Indent())
			{
				foreach (KeyValuePair<TKey, TValue> item in entries)
				{
					string formattedItem = builder.FormatValue(item, formatter);
					builder = builder.Append(formattedItem);
				}
				return builder;
			}
		}

		public static LogBuilder Dictionary<TKey, TValue>(this LogBuilder builder, string name, IEnumerable<KeyValuePair<TKey, TValue>> values, Func<TKey, string>? key = null, Func<TValue, string>? value = null)
		{
			Func<KeyValuePair<TKey, TValue>, string> formatter = (KeyValuePair<TKey, TValue> item) => builder.FormatValue(item.Key, key) + ": " + builder.FormatValue(item.Value, value);
			return builder.Dictionary(name, values, formatter);
		}

		public static LogBuilder DictionaryWithKey<TKey, TValue>(this LogBuilder builder, string name, IEnumerable<KeyValuePair<TKey, TValue>> values, Func<TKey, string>? key = null, Func<TKey, TValue, string?>? item = null)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}
			// The item callback receives the key along with the value, so a value can be formatted
			// depending on its key.
			Func<KeyValuePair<TKey, TValue>, string> formatter = (KeyValuePair<TKey, TValue> value) => builder.FormatValue(value.Key, key) + ": " + builder.FormatValue(value.Value, (TValue x) => item(value.Key, x));
			return builder.Dictionary(name, values, formatter);
		}

		public static LogBuilder MultiDictionary<TKey, TValue, TItem>(this LogBuilder builder, string name, IEnumerable<KeyValuePair<TKey, TValue>> values, Func<TItem, string>? value = null, Func<TKey, string>? key = null, TItem itemType = default(TItem)) where TValue : IEnumerable<TItem>
		{
			// Each value is itself a sequence and is rendered inline as "key: [a, b]" through
			// FormatCollection.
			Func<KeyValuePair<TKey, TValue>, string> formatter = (KeyValuePair<TKey, TValue> item) => builder.FormatValue(item.Key, key) + ": " + builder.FormatCollection(item.Value, value);
			return builder.Dictionary(name, values, formatter);
		}

		public static LogBuilder MultiDictionaryWithKey<TKey, TValue, TItem>(this LogBuilder builder, string name, IEnumerable<KeyValuePair<TKey, TValue>> values, Func<TKey, TItem, string?>? item = null, Func<TKey, string>? key = null, TItem itemType = default(TItem)) where TValue : IEnumerable<TItem>
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}
			Func<KeyValuePair<TKey, TValue>, string> formatter = (KeyValuePair<TKey, TValue> value) => builder.FormatValue(value.Key, key) + ": " + builder.FormatCollection(value.Value, (TItem x) => item(value.Key, x));
			return builder.Dictionary(name, values, formatter);
		}

		public static void SetParameters(this LogWriter? log, Lazy<string> parameters)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}
			// IsBuffered is checked first, so the lazy parameter text is only built when a
			// buffered log can store it.
			if (log.IsBuffered() && !string.IsNullOrEmpty(parameters.Value))
			{
				log.Data["LogExtensions::Parameters"] = parameters.Value;
			}
		}

		public static void SetIsErrorOccurred(this LogWriter? log)
		{
			if (log.IsBuffered())
			{
				log.Data["LogExtensions::IsErrorOccurred"] = true;
			}
		}

		public static bool IsErrorOccurred(this LogWriter? log)
		{
			// True only if the flag entry exists and is the boolean true; any other stored value
			// counts as no error.
			return log != null && log.Data.TryGetValue("LogExtensions::IsErrorOccurred", out object errorFlag) && errorFlag is bool && (bool)errorFlag;
		}

		public static void ApplyTo(this LogWriter? log, CalculationStatistics statistics)
		{
			if (statistics == null)
			{
				throw new ArgumentNullException(nameof(statistics));
			}
			if (log.IsEnabled())
			{
				statistics.QueryExecutionTime = log.GetTimerValue("QueryExecution::Execution");
				statistics.QueryReadingTime = log.GetTimerValue("QueryExecution::Reading");
				statistics.DataProcessingTime = log.GetTimerValue("DataProcessing");
				statistics.TotalCalculationTime = log.GetTimerValue("CalculationStatistics::Total");
				if (log.IsBuffered())
				{
					statistics.Request = Convert.ToString(((IDictionary<object, object>)log.Data).GetValueOrDefault("LogExtensions::Parameters", null));
					// The flag is combined with OR, so an error already recorded on the statistics
					// object is never cleared here.
					statistics.IsErrorOccurred |= log.IsErrorOccurred();
					// Only timers that actually ran, with non-zero values, are listed in the
					// summary line.
					List<ValueTuple<string, TimeSpan>> nonZeroTimes = new[]
					{
						new ValueTuple<string, TimeSpan>("QueryExecutionTime", statistics.QueryExecutionTime),
						new ValueTuple<string, TimeSpan>("QueryReadingTime", statistics.QueryReadingTime),
						new ValueTuple<string, TimeSpan>("DataProcessingTime", statistics.DataProcessingTime),
						new ValueTuple<string, TimeSpan>("TotalCalculationTime", statistics.TotalCalculationTime)
					}.Where((ValueTuple<string, TimeSpan> item) => item.Item2 != TimeSpan.Zero).ToList();
					if (nonZeroTimes.Any())
					{
						// The summary is printed before GetBuffer, so it ends up inside
						// statistics.Log.
						log.Print("/* " + string.Join(", ", from item in nonZeroTimes
							select $"{item.Item1} = {item.Item2}") + " */");
					}
					statistics.Log = log.GetBuffer();
				}
			}
		}

		/// <summary>
		/// Query wrapper that executes and is visited exactly as the original query, but offers
		/// GetLogQuery as an alternative SQL text for logging.
		/// </summary>
		private sealed class LogSqlQuery : ISqlQuery, ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable
		{
			public LogSqlQuery(ISqlQuery original, Func<ISqlQuery> log)
			{
				if (original == null)
				{
					throw new ArgumentNullException(nameof(original));
				}
				if (log == null)
				{
					throw new ArgumentNullException(nameof(log));
				}
				OriginalQuery = original;
				// The log query factory is deferred until a logger asks for it, so building a long
				// log text costs nothing when logging is off.
				LogQuery = Lazy.Create(log, false);
			}

			private ISqlQuery OriginalQuery { get; }

			private Lazy<ISqlQuery> LogQuery { get; }

			public bool HasCustomQuery
			{
				get
				{
					// Reading this runs the factory; a factory returning null means there is no
					// substitute text.
					return LogQuery.Value != null;
				}
			}

			public ISqlQuery GetLogQuery()
			{
				return LogQuery.Value ?? OriginalQuery;
			}

			List<SqlParam> ISqlExpression.GetParameters()
			{
				return OriginalQuery.GetParameters();
			}

			string ISqlCode.AliasPrefix
			{
				[DebuggerStepThrough]
				get
				{
					return OriginalQuery.AliasPrefix;
				}
				set
				{
					// Writes through, so setting the alias prefix on the wrapper changes the
					// original query.
					OriginalQuery.AliasPrefix = value;
				}
			}

			string ISqlCode.GetSql(SqlQueryEnvironment environment)
			{
				return OriginalQuery.GetSql(environment);
			}

			void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
			{
				OriginalQuery.AcceptVisitor(visitor);
			}

			TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
			{
				return OriginalQuery.AcceptVisitor(visitor, context);
			}
		}
	}
}
