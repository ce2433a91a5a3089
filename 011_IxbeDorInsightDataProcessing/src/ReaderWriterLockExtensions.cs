namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;

    using IxbeDor.Insight.Common;

    using log4net.Core;

    /// <summary>
    /// Extension methods that wrap ReaderWriterLockSlim enter and exit calls and log a line for
    /// each, so lock recursion and ordering errors can be traced from the log.
    /// </summary>
    public static class ReaderWriterLockExtensions
    {
        /// <summary>
        /// Each log line starts with "+" for an enter and "-" for an exit, so matching pairs can be
        /// found in the log.
        /// </summary>
        private const string EnterPrefix = "+";
        private const string ExitPrefix  = "-";

        /// <summary>
        /// The ThreadingExtensions lock methods are held as delegates so that the generic Lock
        /// helper can take any of the three lock modes.
        /// </summary>
        private static readonly Func<ReaderWriterLockSlim, ThreadingExtensions.ReadLock>            LockReadMethod            = ThreadingExtensions.LockRead;
        private static readonly Func<ReaderWriterLockSlim, ThreadingExtensions.UpgradeableReadLock> LockUpgradeableReadMethod = ThreadingExtensions.LockUpgradeableRead;
        private static readonly Func<ReaderWriterLockSlim, ThreadingExtensions.WriteLock>           LockWriteMethod           = ThreadingExtensions.LockWrite;

        /// <summary>
        /// Custom log4net level value. Lock tracing is written only when the logger has this level
        /// or a lower threshold enabled.
        /// </summary>
        public static int LogLevelValue { get; } = 1000;

        /// <summary>
        /// The level is named "ReaderWriterLockExtensions::Locks", which is the name used to switch
        /// lock tracing on in the logging configuration.
        /// </summary>
        private static Level LogLevel { get; } = new Level(LogLevelValue, nameof(ReaderWriterLockExtensions)+"::Locks");

        /// <summary>
        /// Builds a one-line snapshot of the lock's held flags, recursion counts and waiting
        /// counts. Each property is read separately, so under contention the values may not all
        /// come from the same moment.
        /// </summary>
        public static string ToLogString(this ReaderWriterLockSlim @lock)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            return LogBuilder.Create()
                             .Value(nameof(@lock.IsReadLockHeld)                    , @lock.IsReadLockHeld)
                             .Value(nameof(@lock.IsUpgradeableReadLockHeld)         , @lock.IsUpgradeableReadLockHeld)
                             .Value(nameof(@lock.IsWriteLockHeld)                   , @lock.IsWriteLockHeld)
                             .Value(nameof(@lock.CurrentReadCount)                  , @lock.CurrentReadCount)
                             .Value(nameof(@lock.RecursiveReadCount)                , @lock.RecursiveReadCount)
                             .Value(nameof(@lock.RecursiveUpgradeCount)             , @lock.RecursiveUpgradeCount)
                             .Value(nameof(@lock.RecursiveWriteCount)               , @lock.RecursiveWriteCount)
                             .Value(nameof(@lock.WaitingReadCount)                  , @lock.WaitingReadCount)
                             .Value(nameof(@lock.WaitingUpgradeCount)               , @lock.WaitingUpgradeCount)
                             .Value(nameof(@lock.WaitingWriteCount)                 , @lock.WaitingWriteCount)
                             .ToString();
        }

        private static void PrintLock(this LogWriter log, ReaderWriterLockSlim @lock, bool enter, string method, string message, params object[] args)
        {
            if (@lock == null)                                  { return; }
            // The level check comes before string.Format and the lock snapshot, so the formatting
            // cost is only paid when tracing is on.
            if (!log.IsLevelEnabled(LogLevel))                  { return; }

            var prefix  = enter ? EnterPrefix : ExitPrefix;
            // The message is a composite format string. Braces in the message that are not
            // placeholders, or fewer args than placeholders, make string.Format throw, but only
            // while tracing is enabled.
            var msg     = string.Format(message, args);
            var info    = ToLogString(@lock);
            var suffix  = !string.IsNullOrEmpty(info) ? $" // Info = {{ {info} }}" : null;

            log.Print($"/* {prefix} {method} : {msg}{suffix} */");
        }

        private static void PrintEnterLock(this LogWriter log, ReaderWriterLockSlim @lock, string method, string message, params object[] args)
        {
            log.PrintLock(@lock, true, method, message, args);
        }

        /// <summary>
        /// Appends the timeout to the message text. It is added before formatting, so a timeout
        /// string must not contain braces.
        /// </summary>
        private static void PrintEnterLock(this LogWriter log, ReaderWriterLockSlim @lock, TimeSpan timeout, string method, string message, params object[] args)
        {
            log.PrintEnterLock(@lock, method, message + $" (Timeout = {timeout})", args);
        }

        private static void PrintExitLock(this LogWriter log, ReaderWriterLockSlim @lock, string method, string message, params object[] args)
        {
            log.PrintLock(@lock, false, method, message, args);
        }

        /// <summary>
        /// Logs the enter, takes the lock through the given method, and returns a disposable that
        /// releases the lock and then logs the exit. The CallerMemberName parameter makes the
        /// logged method name that of the public caller, for example LockRead.
        /// </summary>
        private static DisposableValue Lock<T>(ReaderWriterLockSlim @lock, Func<ReaderWriterLockSlim, T> method, LogWriter log, string message, object[] args,
                                               [CallerMemberName] string methodName = null) where T : IDisposable
        {
            if (method == null) { throw new ArgumentNullException(nameof(method)); }

            // The enter line is logged before the lock is taken, so a thread that blocks or throws
            // with LockRecursionException still leaves its attempt in the log.
            log.PrintEnterLock(@lock, methodName, message, args);

            var result = method(@lock);

            return Disposable.Create(() =>
                                     {
                                         // The lock is released first and the exit is logged
                                         // afterwards, so the snapshot in the exit line shows the
                                         // state after the release.
                                         result.Dispose();

                                         log.PrintExitLock(@lock, methodName, message, args);

                                         return;
                                     });
        }

        /// <summary>Locks in read mode</summary>
        /// <param name="lock"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <exception cref="LockRecursionException">The EnterReadLock method can throw
        /// System.Threading.LockRecursionException for either of two reasons.
        /// The Logging ReaderWriterLockExtensions::Locks log level can be enable
        /// to help diagnose the cause of the exception.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.EnterReadLock"/>
        public static DisposableValue LockRead(this ReaderWriterLockSlim @lock, LogWriter log, string message, params object[] args)
        {
            // methodName is left to CallerMemberName, so the trace line names "LockRead".
            return Lock(@lock, LockReadMethod, log, message, args);
        }

        /// <summary>Locks in upgradeable mode</summary>
        /// <param name="lock"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <exception cref="LockRecursionException">The EnterUpgradeableReadLock method can throw
        /// System.Threading.LockRecursionException for either of two reasons.
        /// The Logging ReaderWriterLockExtensions::Locks log level can be enable
        /// to help diagnose the cause of the exception.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.EnterUpgradeableReadLock"/>

        public static DisposableValue LockUpgradeableRead(this ReaderWriterLockSlim @lock, LogWriter log, string message, params object[] args)
        {
            return Lock(@lock, LockUpgradeableReadMethod, log, message, args);
        }

        /// <summary>Locks in write mode</summary>
        /// <param name="lock"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <exception cref="LockRecursionException">The EnterWriteLock method can throw
        /// System.Threading.LockRecursionException for either of two reasons.
        /// The Logging ReaderWriterLockExtensions::Locks log level can be enable
        /// to help diagnose the cause of the exception.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.EnterWriteLock"/>
        public static DisposableValue LockWrite(this ReaderWriterLockSlim @lock, LogWriter log, string message, params object[] args)
        {
            return Lock(@lock, LockWriteMethod, log, message, args);
        }

        /// <summary>Locks in read mode</summary>
        /// <param name="lock"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <exception cref="LockRecursionException">The EnterReadLock method can throw
        /// System.Threading.LockRecursionException for either of two reasons.
        /// The Logging ReaderWriterLockExtensions::Locks log level can be enable
        /// to help diagnose the cause of the exception.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.EnterReadLock"/>
        public static void EnterReadLock(this ReaderWriterLockSlim @lock, LogWriter log, string message, params object[] args)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            log.PrintEnterLock(@lock, nameof(EnterReadLock), message, args);

            // Logging comes before EnterReadLock so that a deadlocked or recursing thread still
            // shows the attempt.
            @lock.EnterReadLock();
        }

        /// <summary>Locks in upgradeable mode</summary>
        /// <param name="lock"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <exception cref="LockRecursionException">The EnterUpgradeableReadLock method can throw
        /// System.Threading.LockRecursionException for either of two reasons.
        /// The Logging ReaderWriterLockExtensions::Locks log level can be enable
        /// to help diagnose the cause of the exception.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.EnterUpgradeableReadLock"/>
        public static void EnterUpgradeableReadLock(this ReaderWriterLockSlim @lock, LogWriter log, string message, params object[] args)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            log.PrintEnterLock(@lock, nameof(EnterUpgradeableReadLock), message, args);

            @lock.EnterUpgradeableReadLock();
        }

        /// <summary>Locks in write mode</summary>
        /// <param name="lock"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <exception cref="LockRecursionException">The EnterWriteLock method can throw
        /// System.Threading.LockRecursionException for either of two reasons.
        /// The Logging ReaderWriterLockExtensions::Locks log level can be enable
        /// to help diagnose the cause of the exception.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.EnterWriteLock"/>
        public static void EnterWriteLock(this ReaderWriterLockSlim @lock, LogWriter log, string message, params object[] args)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            log.PrintEnterLock(@lock, nameof(EnterWriteLock), message, args);

            @lock.EnterWriteLock();
        }

        /// <summary>Exits read mode</summary>
        /// <param name="lock"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        ///<seealso cref="ReaderWriterLockSlim.ExitReadLock"/>
        public static void ExitReadLock(this ReaderWriterLockSlim @lock, LogWriter log, string message, params object[] args)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            // The exit is logged while the lock is still held, so the snapshot shows the state
            // just before the release.
            log.PrintExitLock(@lock, nameof(ExitReadLock), message, args);

            @lock.ExitReadLock();
        }

        /// <summary>Exits upgradeable mode</summary>
        /// <param name="lock"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.ExitUpgradeableReadLock"/>
        public static void ExitUpgradeableReadLock(this ReaderWriterLockSlim @lock, LogWriter log, string message, params object[] args)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            log.PrintExitLock(@lock, nameof(ExitUpgradeableReadLock), message, args);

            @lock.ExitUpgradeableReadLock();
        }

        /// <summary>Exits write mode</summary>
        /// <param name="lock"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.ExitWriteLock"/>
        public static void ExitWriteLock(this ReaderWriterLockSlim @lock, LogWriter log, string message, params object[] args)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            log.PrintExitLock(@lock, nameof(ExitWriteLock), message, args);

            @lock.ExitWriteLock();
        }

        /// <summary>Attemps to lock in read mode</summary>
        /// <param name="lock"></param>
        /// <param name="millisecondsTimeout"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <exception cref="LockRecursionException">The TryEnterReadLock method can throw
        /// System.Threading.LockRecursionException for either of two reasons.
        /// The Logging ReaderWriterLockExtensions::Locks log level can be enable
        /// to help diagnose the cause of the exception.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.TryEnterReadLock(int)"/>
        public static bool TryEnterReadLock(this ReaderWriterLockSlim @lock, int millisecondsTimeout, LogWriter log, string message, params object[] args)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            // The attempt is logged after it returns, so a blocked thread leaves no line until the
            // timeout ends. The logged line also does not say whether the lock was acquired.
            var result = @lock.TryEnterReadLock(millisecondsTimeout);

            // TimeSpan.FromMilliseconds(-1) is logged as -00:00:00.0010000, which stands for an
            // infinite wait.
            log.PrintEnterLock(@lock, TimeSpan.FromMilliseconds(millisecondsTimeout), nameof(TryEnterReadLock), message, args);

            return result;
        }

        /// <summary>Attemps to lock in read mode</summary>
        /// <param name="lock"></param>
        /// <param name="timeout"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is a negative number other than -1 milliseconds,
        /// which represents an infinite time-out -or- timeout is greater than Int32.MaxValue.</exception>
        /// <exception cref="LockRecursionException">The TryEnterReadLock method can throw
        /// System.Threading.LockRecursionException for either of two reasons.
        /// The Logging ReaderWriterLockExtensions::Locks log level can be enable
        /// to help diagnose the cause of the exception.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.TryEnterReadLock(TimeSpan)"/>
        public static bool TryEnterReadLock(this ReaderWriterLockSlim @lock, TimeSpan timeout, LogWriter log, string message, params object[] args)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            var result = @lock.TryEnterReadLock(timeout);

            log.PrintEnterLock(@lock, timeout, nameof(TryEnterReadLock), message, args);

            return result;
        }

        /// <summary>Attemps to lock in upgradeable mode</summary>
        /// <param name="lock"></param>
        /// <param name="millisecondsTimeout"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <exception cref="LockRecursionException">The TryEnterUpgradeableReadLock method can throw
        /// System.Threading.LockRecursionException for either of two reasons.
        /// The Logging ReaderWriterLockExtensions::Locks log level can be enable
        /// to help diagnose the cause of the exception.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.TryEnterUpgradeableReadLock(int)"/>
        public static bool TryEnterUpgradeableReadLock(this ReaderWriterLockSlim @lock, int millisecondsTimeout, LogWriter log, string message, params object[] args)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            var result = @lock.TryEnterUpgradeableReadLock(millisecondsTimeout);

            log.PrintEnterLock(@lock, TimeSpan.FromMilliseconds(millisecondsTimeout), nameof(TryEnterUpgradeableReadLock), message, args);

            return result;
        }

        /// <summary>Attemps to lock in upgradeable mode</summary>
        /// <param name="lock"></param>
        /// <param name="timeout"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is a negative number other than -1 milliseconds,
        /// which represents an infinite time-out -or- timeout is greater than Int32.MaxValue.</exception>
        /// <exception cref="LockRecursionException">The TryEnterUpgradeableReadLock method can throw
        /// System.Threading.LockRecursionException for either of two reasons.
        /// The Logging ReaderWriterLockExtensions::Locks log level can be enable
        /// to help diagnose the cause of the exception.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.TryEnterUpgradeableReadLock(TimeSpan)"/>
        public static bool TryEnterUpgradeableReadLock(this ReaderWriterLockSlim @lock, TimeSpan timeout, LogWriter log, string message, params object[] args)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            var result = @lock.TryEnterUpgradeableReadLock(timeout);

            log.PrintEnterLock(@lock, timeout, nameof(TryEnterUpgradeableReadLock), message, args);

            return result;
        }

        /// <summary>Attemps to lock in write mode</summary>
        /// <param name="lock"></param>
        /// <param name="millisecondsTimeout"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <exception cref="LockRecursionException">The TryEnterWriteLock method can throw
        /// System.Threading.LockRecursionException for either of two reasons.
        /// The Logging ReaderWriterLockExtensions::Locks log level can be enable
        /// to help diagnose the cause of the exception.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.TryEnterWriteLock(int)"/>
        public static bool TryEnterWriteLock(this ReaderWriterLockSlim @lock, int millisecondsTimeout, LogWriter log, string message, params object[] args)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            var result = @lock.TryEnterWriteLock(millisecondsTimeout);

            log.PrintEnterLock(@lock, TimeSpan.FromMilliseconds(millisecondsTimeout), nameof(TryEnterWriteLock), message, args);

            return result;
        }

        /// <summary>Attemps to lock in write mode</summary>
        /// <param name="lock"></param>
        /// <param name="timeout"></param>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        /// <exception cref="ArgumentNullException"><paramref name="lock"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is a negative number other than -1 milliseconds,
        /// which represents an infinite time-out -or- timeout is greater than Int32.MaxValue.</exception>
        /// <exception cref="LockRecursionException">The TryEnterWriteLock method can throw
        /// System.Threading.LockRecursionException for either of two reasons.
        /// The Logging ReaderWriterLockExtensions::Locks log level can be enable
        /// to help diagnose the cause of the exception.</exception>
        /// <seealso cref="LockRead"/>
        /// <seealso cref="LockUpgradeableRead"/>
        /// <seealso cref="LockWrite"/>
        /// <seealso cref="ReaderWriterLockSlim.TryEnterWriteLock(TimeSpan)"/>
        public static bool TryEnterWriteLock(this ReaderWriterLockSlim @lock, TimeSpan timeout, LogWriter log, string message, params object[] args)
        {
            if (@lock == null) { throw new ArgumentNullException(nameof(@lock)); }

            var result = @lock.TryEnterWriteLock(timeout);

            log.PrintEnterLock(@lock, timeout, nameof(TryEnterWriteLock), message, args);

            return result;
        }
    }
}
