/*
 * Carries one error or warning message with an optional exception. The parameterless constructor
 * gives an empty entry, which InstallationModel uses as the login's initial error.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    using System;

    public class ErrorStorage
    {
        public ErrorStorage()
        {
        }

        public ErrorStorage(string message, Exception ex = null, bool isWarning = false)
        {
            this.Message = message;
            this.ExceptionObject = ex;
            this.IsWarning = isWarning;
        }

        public string Message { get; set; }

        public Exception ExceptionObject { get; set; }

        public bool IsWarning { get; set; }
    }
}
