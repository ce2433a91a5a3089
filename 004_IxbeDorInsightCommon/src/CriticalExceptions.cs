/*
 * Classifies exceptions as critical after stripping TargetInvocationException wrappers. Both
 * public checks share the unwrapping and the core test for fatal runtime, security and flagged
 * InsightException types. The broader check also counts NullReferenceException and
 * IndexOutOfRangeException.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// 严重异常
    /// </summary>
    public static class CriticalExceptions
    {
        /// <summary>
        /// 是否是严重异常
        /// </summary>
        /// <param name="exception">异常</param>
        public static bool IsCriticalException(this Exception exception)
        {
            var current = Unwrap(exception);

            return current is NullReferenceException
                   || current is IndexOutOfRangeException
                   || IsCriticalSystemExceptionCore(current);
        }
        /// <summary>
        /// 是否是严重系统异常
        /// </summary>
        /// <param name="exception">异常</param>
        public static bool IsCriticalSystemException(this Exception exception)
        {
            var current = Unwrap(exception);

            return IsCriticalSystemExceptionCore(current);
        }
        private static bool IsCriticalSystemExceptionCore(Exception ex)
        {
            // Because && binds tighter than ||, an InsightException counts only when its
            // IsCritical is true; each is-test also matches subclasses.
            return ex is StackOverflowException
                   || ex is OutOfMemoryException
                   || ex is AccessViolationException
                   || ex is SEHException
                   || ex is ThreadAbortException
                   || ex is Exceptions.InsightException insight && insight.IsCritical
                   || ex is SecurityException;
        }

        private static Exception Unwrap(Exception ex)
        {
            // A wrapper with no inner exception ends the loop and is tested itself; a
            // TargetInvocationException wrapping another TargetInvocationException that wraps an
            // OutOfMemoryException unwraps to the OutOfMemoryException.
            while (ex is TargetInvocationException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            return ex;
        }
    }
}
