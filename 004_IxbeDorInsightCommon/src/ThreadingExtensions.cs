/*
 * Scoped lock helpers for ReaderWriterLockSlim. Each LockX extension checks the lock for null,
 * enters the matching mode and returns a struct whose Dispose exits that same mode, so a using
 * block pairs enter with exit. Calls to the private Print and PrintTrace methods surround each
 * enter and exit.
 */
using System;
using System.Threading;
using log4net;

namespace IxbeDor.Insight.Common
{
    public static class ThreadingExtensions
    {
        /// <summary>
        /// Disposing it a second time, or from a thread other than the one that entered, makes
        /// ExitReadLock throw SynchronizationLockException, because the lock tracks its owning
        /// thread.
        /// </summary>
        public struct ReadLock : IDisposable
        {
            public ReadLock(ReaderWriterLockSlim value)
            {
                Lock = value;
            }

            private ReaderWriterLockSlim Lock { get; }

            public void Dispose()
            {
                // A default-constructed struct has a null Lock, so Dispose skips the exit.
                Lock?.ExitReadLock();
                PrintTrace($"Exit ReadLock {Lock?.GetHashCode()}");
            }
        }

        /// <summary>
        /// Only one thread at a time may hold upgradeable mode. Inside it, LockWrite can be taken
        /// to upgrade, and that write guard must be disposed before this one.
        /// </summary>
        public struct UpgradeableReadLock : IDisposable
        {
            public UpgradeableReadLock(ReaderWriterLockSlim value)
            {
                Lock = value;
            }

            private ReaderWriterLockSlim Lock { get; }

            public void Dispose()
            {
                Lock?.ExitUpgradeableReadLock();
                PrintTrace($"Exit UpgradeableReadLock {Lock?.GetHashCode()}");
            }
        }

        public struct WriteLock : IDisposable
        {
            public WriteLock(ReaderWriterLockSlim value)
            {
                Lock = value;
            }

            private ReaderWriterLockSlim Lock { get; }

            public void Dispose()
            {
                Lock?.ExitWriteLock();
                PrintTrace($"Exit WriteLock {Lock?.GetHashCode()}");
            }            
        }
        
        /// <summary>
        /// Blocks until read mode is granted; the guard is meant for a using statement, for example
        /// using (rw.LockRead()) { ... }.
        /// </summary>
        public static ReadLock LockRead(this ReaderWriterLockSlim @lock)
        {
            if (@lock == null)
            {
                throw new ArgumentNullException(nameof(@lock));
            }

            PrintTrace($"Begin Enter ReadLock {@lock.GetHashCode()}");
            @lock.EnterReadLock();
            Print($"End Enter ReadLock {@lock.GetHashCode()}");
            return new ReadLock(@lock);
        }

        private static void PrintTrace(string s)
        {
        }

        public static UpgradeableReadLock LockUpgradeableRead(this ReaderWriterLockSlim @lock)
        {
            if (@lock == null)
            {
                throw new ArgumentNullException(nameof(@lock));
            }

            PrintTrace($"Begin Enter UpgradeableReadLock {@lock.GetHashCode()}");
            @lock.EnterUpgradeableReadLock();
            Print($"End Enter UpgradeableReadLock {@lock.GetHashCode()}");
            return new UpgradeableReadLock(@lock);
        }

        public static WriteLock LockWrite(this ReaderWriterLockSlim @lock)
        {
            if (@lock == null)
            {
                throw new ArgumentNullException(nameof(@lock));
            }

            PrintTrace($"Begin Enter WriteLock {@lock.GetHashCode()}");
            // EnterWriteLock blocks until all readers and writers have left.
            @lock.EnterWriteLock();
            Print($"End Enter WriteLock {@lock.GetHashCode()}");
            return new WriteLock(@lock);
        }

        private static void Print(string s)
        {
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ThreadingExtensions));
    }
}
