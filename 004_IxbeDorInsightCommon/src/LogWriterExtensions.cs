using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using log4net.Core;

namespace IxbeDor.Insight.Common
{
  /// <summary>
  ///   Extensions for <see cref="LogWriter"/> type.
  /// </summary>
  public static class LogWriterExtensions
  {
    public static bool IsEnabled(this LogWriter log)
    {
      // buffered output is permitted even if log is not set
      return log is not null && (log.Logger is not null || log.Buffer is not null);
    }


    public static bool IsInfoEnabled(this LogWriter log)
    {
      // A buffered writer reports info as enabled even when restricted to exceptions or when the
      // logger is off, because the buffer takes all messages.
      return IsEnabled(log) && (!log.LogOnlyExceptions && log.Logger is not null && log.Logger.IsInfoEnabled || IsBuffered(log));
    }

    public static bool IsDebugEnabled(this LogWriter log)
    {
      return IsEnabled(log) && (!log.LogOnlyExceptions && log.Logger is not null && log.Logger.IsDebugEnabled || IsBuffered(log));
    }

    public static bool IsVerboseEnabled(this LogWriter log)
    {
      // Verbose is checked on the underlying log4net logger because ILog has no IsVerboseEnabled
      // property.
      return IsEnabled(log) && (!log.LogOnlyExceptions && log.Logger is not null && log.Logger.Logger.IsEnabledFor(Level.Verbose) || IsBuffered(log));
    }

    public static bool IsLevelEnabled(this LogWriter log, Level level)
    {
      // Unlike the other checks, a buffer alone does not make a level count as enabled here.
      return IsEnabled(log) && !log.LogOnlyExceptions && log.Logger is not null && log.Logger.Logger.IsEnabledFor(level);
    }

    /// <summary>
    ///   Writes the specified message in effect. Or ignores message if <paramref name="log"/> is <c>null</c>.
    /// </summary>
    /// <param name="log">The log to write.</param>
    /// <param name="message">The message.</param>
    /// <param name="args">Optional message arguments.</param>
    public static void Print(this LogWriter log, string message, params object[] args)
    {
      if (IsEnabled(log))
        log.Write(null, message, args);
    }

    /// <summary>
    ///   Appends content of specified log to current log.
    /// </summary>
    /// <param name="log">The log to append <paramref name="other"/> content to.</param>
    /// <param name="other">The log instance to take buffered text from.</param>
    /// <returns><c>true</c> if method succeeds in appending <paramref name="other"/> content to <paramref name="log"/>;
    /// <c>false</c> otherwise (e.g. if <paramref name="log"/> or <paramref name="other"/> is <c>null</c>.</returns>
    public static bool Append(this LogWriter log, LogWriter other)
    {
      if (IsEnabled(log) && IsEnabled(other) && IsBuffered(other))
      {
        // Trimmed so the trailing line break from AppendLine is not logged as an extra blank line.
        string text = GetBuffer(other).TrimEnd();
        if (!string.IsNullOrEmpty(text))
        {
          Print(log, text);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    ///   Writes the specified exception description with optional parameters to the logger. Or ignores it if <paramref name="log"/> is <c>null</c>.
    /// </summary>
    /// <param name="log">The log to write.</param>
    /// <param name="exception">The exception instance.</param>
    /// <param name="message">The error message.</param>
    /// <param name="args">Optional message arguments.</param>
    public static void PrintException(this LogWriter log, Exception exception, string message = null, params object[] args)
    {
      if (IsEnabled(log))
        log.Write(exception, message, args);
    }
    
    /// <summary>
    ///   Logs information about method is starting.
    /// </summary>
    /// <param name="log">The log.</param>
    /// <param name="methodName">Name of the method that is ending.</param>
    /// <param name="description">The description to log with message or <c>null</c> if no extra description is required.</param>
    /// <param name="args">Arguments to embed into description text.</param>
    public static void Start(this LogWriter log, [CallerMemberName] string methodName = null, string description = null, params object[] args)
    {
      if (IsEnabled(log))
      {
        // The second template is used only when a description exists, so no empty parentheses
        // appear.
        string template = string.IsNullOrEmpty(description) ? "########## Start of {0}" : "########## Start of {0} ({1})";
        // The description is itself a format string, so literal braces in it must be doubled.
        string formattedDescription = !string.IsNullOrEmpty(description) ? string.Format(description, args) : null;
        string message = string.Format(template, methodName, formattedDescription);

        log.Print(message);
      }
    }

    /// <summary>
    ///   Logs information about method is ending.
    /// </summary>
    /// <param name="log">The log.</param>
    /// <param name="methodName">Name of the method that is ending.</param>
    /// <param name="description">The description to log with message or <c>null</c> if no extra description is required.</param>
    /// <param name="args">Arguments to embed into description text.</param>
    public static void End(this LogWriter log, [CallerMemberName] string methodName = null, string description = null, params object[] args)
    {
      if (IsEnabled(log))
      {
        string template = string.IsNullOrEmpty(description) ? "********** End of {0}" : "********** End of {0} ({1})";
        string formattedDescription = !string.IsNullOrEmpty(description) ? string.Format(description, args) : null;
        string message = string.Format(template, methodName, formattedDescription);

        log.Print(message);
      }
    }

    /// <summary>
    ///   Logs information about method is starting and returns <see cref="IDisposable"/> object that 
    ///   logs method end call and its execution time when disposed.
    /// </summary>
    /// <param name="log">The log.</param>
    /// <param name="methodName">Name of the method that is ending.</param>
    /// <param name="parameters">The method parameters description.</param>
    /// <returns>Disposable object that logs method end call and its execution time when disposed.</returns>
    public static DisposableValue Begin(this LogWriter log, [CallerMemberName] string methodName = null, Lazy<string> parameters = null)
    {
      // The disposable is returned either way, so callers can always dispose it.
      if (!IsEnabled(log))
        return Disposable.Empty;
      
      Start(log, methodName);

      // Reading parameters.Value runs the lazy factory, so the description is only built when info
      // output is enabled.
      if (parameters is not null && IsInfoEnabled(log) && !string.IsNullOrEmpty(parameters.Value))
        log.Print("/* Parameters:{0}{1} */", Environment.NewLine, parameters);
      
      var stopwatch = Stopwatch.StartNew();
      // The elapsed time is measured from after the start message was written until the result is
      // disposed.
      return Disposable.Create(() =>
      {
        stopwatch.Stop();
        End(log, methodName, "Execution time: {0}", stopwatch.Elapsed);
      });
    }


    public static IEnumerable<T> WithLogging<T>(this IEnumerable<T> source, LogWriter log,
      int frequency, string prolog = null, Func<T, int, string> format = null)
    {
      if (source is null)
        throw new ArgumentNullException(nameof(source));
      // A frequency of zero would divide by zero below, so it turns logging off. Source is
      // validated when the method is called, not when it is enumerated.
      return IsEnabled(log) && frequency != 0 ? core() : source;

      IEnumerable<T> core() => source.Select((item, index) =>
      {
        // Counting starts at one: a frequency of 3 logs the 3rd, 6th and 9th items. A negative
        // frequency acts like its absolute value.
        if ((index + 1) % frequency == 0)
        {
          string text = format is not null ? format(item, index + 1) : LogWriter.AsString(item);
          log.Print(prolog + text);
        }

        return item;
      });
    }

    /// <summary>
    ///   Returns copy of given instance of <see cref="LogWriter"/> with <see cref="LogWriter.LogOnlyExceptions"/> set
    ///   according to value of <paramref name="value"/>, or <paramref name="log"/> if it already has requested state.
    /// </summary>
    /// <param name="log">The instance to copy</param>
    /// <param name="value">Value of <see cref="LogWriter.LogOnlyExceptions"/> to set.</param>
    /// <returns>Copy of <paramref name="log"/> with <see cref="LogWriter.LogOnlyExceptions"/> set according to specified value.</returns>
    public static LogWriter WithLogOnlyExceptions(this LogWriter log, bool value = true)
    {
      if (log is null || value == log.LogOnlyExceptions)
        return log;

      // The copy keeps the same buffer object, so text written through either writer appears in
      // both; Timers and Data are not copied.
      return new LogWriter(log.Logger, value, log.Buffer);
    }

    /// <summary>
    /// Returns copy of given instance of <see cref="LogWriter"/> with <see cref="LogWriter.Buffer"/> set
    /// according to value of <paramref name="enableBuffer"/>, or <paramref name="log"/> if it already has requested state.
    /// </summary>
    /// <param name="log">The instance to copy</param>
    /// <param name="enableBuffer">Value to indicate whether text buffering must be enabled.</param>
    /// <returns>Copy of <paramref name="log"/> with <see cref="LogWriter.Buffer"/> set according to specified value.</returns>
    public static LogWriter WithBuffer(this LogWriter log, bool enableBuffer = true)
    {
      if (log is null || enableBuffer == (log.Buffer is not null))
        return log;

      // A new buffer starts empty; turning the buffer off gives a copy with none.
      return new LogWriter(log.Logger, log.LogOnlyExceptions, enableBuffer ? new StringBuilder() : null);
    }

    public static bool IsBuffered(this LogWriter log)
    {
      return log?.Buffer is not null;
    }

    public static string GetBuffer(this LogWriter log)
    {
      return log?.Buffer?.ToString() ?? string.Empty;
    }

    public static Stopwatch GetTimer(this LogWriter log, string name)
    {
      // Returns null for an empty name or a disabled writer; otherwise it creates the stopwatch
      // unstarted on first use.
      return string.IsNullOrEmpty(name) || !IsEnabled(log) ? null : log.Timers.GetOrAdd(name, _ => new Stopwatch());
    }

    public static Stopwatch GetTimerOrDefault(this LogWriter log, string name)
    {
      // Unlike GetTimer, this never creates a timer.
      return string.IsNullOrEmpty(name) || !IsEnabled(log) || !log.Timers.TryGetValue(name, out var sw) ? null : sw;
    }

    public static bool TryGetTimer(this LogWriter log, string name, out Stopwatch stopwatch)
    {
      if (string.IsNullOrEmpty(name) || !IsEnabled(log))
      {
        stopwatch = null;
        return false;
      }

      return log.Timers.TryGetValue(name, out stopwatch);
    }

    public static TimeSpan GetTimerValue(this LogWriter log, string name)
    {
      // An unknown timer reads as TimeSpan.Zero, which looks the same as a timer that has not run
      // yet.
      return TryGetTimer(log, name, out var sw) ? sw.Elapsed : default;
    }

    public static Stopwatch StartTimer(this LogWriter log, string name)
    {
      var sw = GetTimer(log, name);
      // Starting a timer again resumes it, so elapsed time adds up across start and stop pairs.
      sw?.Start();
      return sw;
    }

    public static TimeSpan? StopTimer(this LogWriter log, string name)
    {
      if (TryGetTimer(log, name, out var sw))
      {
        sw.Stop();
        return sw.Elapsed;
      }

      return null;
    }
  }
}
