using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using log4net;
using log4net.Core;

namespace IxbeDor.Insight.Common
{
  /// <summary>
  ///   Abstract log writer.
  /// </summary>
  /// <sealedonly/>
  /// <thread-safety>Mutable instance members are NOT thread-safety. Static members and properties are thread-safe.</thread-safety>
  public sealed class LogWriter
  {
    #region Constants

    /// <summary>
    /// Settings key read by GetExceptionText to decide whether full exception text, including the
    /// stack trace, is written.
    /// </summary>
    private const string DebugSettingsKey = "Debug";

    #endregion


    #region Static methods

    /// <summary>
    ///   Creates a new log writer using<see cref="ILog"/> logger instance.
    /// </summary>
    /// <param name="log">Logger instance.</param>
    /// <param name="onlyExceptions">If set to <c>true</c> the writer will log only exceptions and no regular messages.</param>
    /// <returns>New log writer instance.</returns>
    public static LogWriter Create(ILog log, bool onlyExceptions = false)
    {
      return new LogWriter(log, onlyExceptions, null);
    }

    /// <summary>
    ///   Creates a new buffered log writer using optional instance of <see cref="ILog"/> logger.
    /// </summary>
    /// <param name="log">Optional instance of logger.</param>
    /// <param name="onlyExceptions">If set to <c>true</c> the writer will log only exceptions and no regular messages.</param>
    /// <returns>New buffered log writer instance.</returns>
    public static LogWriter CreateBuffered(ILog log = null, bool onlyExceptions = false)
    {
      // A buffer is created even when no logger is given, so a buffered writer still collects text
      // with a null log.
      return new LogWriter(log, onlyExceptions, new StringBuilder());
    }

    /// <summary>
    ///  Creates a new log writer using <see cref="ILog"/> named after specified type.
    /// </summary>
    /// <param name="loggerType">Logger instance type.</param>
    /// <param name="onlyExceptions">If set to <c>true</c> the writer will log only exceptions and no regular messages.</param>
    /// <returns>New log writer instance named after specified type.</returns>
    public static LogWriter Create(Type loggerType, bool onlyExceptions = false)
    {
      ILog log = LogManager.GetLogger(loggerType);
      return Create(log, onlyExceptions);
    }

    /// <summary>
    /// Without arguments, the message is returned as is, so braces in plain text are not parsed as
    /// format items.
    /// </summary>
    public static string FormatMessage(string message, params object[] args)
    {
      return (args is null || args.Length == 0) ? (message ?? string.Empty) : string.Format(message, args);
    }

    public static string AsString(object value)
    {
      // DBNull is shown as null so database values print the same way as missing values.
      if (value is null || Convert.IsDBNull(value))
        return "<Null>";

      // Strings are also IEnumerable, so an empty string prints as <Empty>. Checking a one-shot
      // sequence consumes its first element.
      if (value is IEnumerable enumerableValue && !enumerableValue.Cast<object>().Any())
        return "<Empty>";

      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    #endregion


    #region Constructor

    internal LogWriter(ILog log, bool onlyExceptions, StringBuilder buffer)
    {
      Logger = log;
      LogOnlyExceptions = onlyExceptions;
      Buffer = buffer;
    }

    #endregion

    #region Properties

    /// <summary>
    ///   Gets or sets get the dictionary for storing arbitrary data in current log.
    /// </summary>
    /// <value>
    ///   Dictionary inside which arbitrary data can be stored.
    /// </value>
    public IDictionary<object, object> Data { get; } = new ConcurrentDictionary<object, object>();

    /// <summary>
    /// Named stopwatches shared by every writer that holds this instance; a copy made by the With
    /// methods starts with an empty set.
    /// </summary>
    internal ConcurrentDictionary<string, Stopwatch> Timers { get; } = new ConcurrentDictionary<string, Stopwatch>();

    internal ILog Logger { get; }

    internal StringBuilder Buffer { get; }

    /// <summary>
    ///   Gets a value indicating whether this [log only errors].
    /// </summary>
    /// <value><c>true</c> if [log only errors]; otherwise, <c>false</c>.</value>
    public bool LogOnlyExceptions { get; }

    #endregion


    #region Private methods
    
    /// <summary>
    /// A null exception means an info message. Info output is dropped when LogOnlyExceptions is
    /// set, while exceptions are written regardless of that flag.
    /// </summary>
    internal void Write(Exception exception, string message = null, params object[] args)
    {
      if (exception is null)
      {
        ILog log = Logger is not null && Logger.IsInfoEnabled && !LogOnlyExceptions ? Logger : null;
        if (log is not null || Buffer is not null)
        {
          // Formatting happens only when some sink will receive the text, which avoids the cost
          // when logging is off.
          string text = FormatMessage(message, args);

          if (log is not null)
            log.Info(text);

          // The buffer is written even when the logger is off or restricted to exceptions, so it
          // keeps every message.
          Buffer?.AppendLine(text);
        }
      }
      else
      {
        ILog log = Logger is not null && Logger.IsErrorEnabled ? Logger : null;
        if (log is not null || Buffer is not null)
        {
          // Without a message, the exception message becomes the text, so the log line is never
          // empty.
          string text = !string.IsNullOrEmpty(message) ? FormatMessage(message, args) : exception.Message;

          if (log is not null)
            log.Error(text, exception);

          if (Buffer is not null)
          {
            // The logger receives the exception object itself, while the buffer receives only
            // text, so it gets the details appended.
            string exceptionDetails = GetExceptionText(exception);
            Buffer.AppendLine(text).AppendLine(exceptionDetails);
          }
        }
      }
    }

    /// <summary>
    ///   Gets the exception text.
    /// </summary>
    /// <param name="ex">Exception instance.</param>
    /// <returns>Exception presentation text.</returns>
    public static string GetExceptionText(Exception ex)
    {
      bool IsDebugMode()
      {
        // Reads the global settings on every call; when no settings service is registered, debug
        // mode counts as off.
        ISettingsManager settings = GlobalServiceProvider.GetService<ISettingsManager>();
        return settings is not null && SettingsManager.GetBoolSettings(settings, DebugSettingsKey, false);
      }

      if (ex is null)
        throw new ArgumentNullException(nameof(ex));

      return IsDebugMode()
               ? ex.ToString()
               : string.Format("Exception [{0}]: {1}.", ex.GetType(), ex.Message);
    }

    #endregion
  }
}
