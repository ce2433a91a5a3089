/*
 * Exception for a mismatched export file version; the message is built inside the base constructor
 * call from the same three values that are then stored for callers.
 */
using System;

namespace IxbeDor.Insight.DataDefs
{
    public class ExportFileVersionException : ApplicationException
    {
        private readonly string _expectedVesion;
        private readonly string _currentVersion;
        private readonly bool _isSupportedVersion;


        public ExportFileVersionException(string expectedVesion, string currentVersion, bool isSupportedVersion) : base(GetErrorMessage(expectedVesion, currentVersion, isSupportedVersion))
        {
            _expectedVesion = expectedVesion;
            _currentVersion = currentVersion;
            _isSupportedVersion = isSupportedVersion;
        }

        /// <summary>
        /// When isSupportedVersion is true the message names both versions and asks for the
        /// expected one; when false it only reports the current version as unsupported.
        /// </summary>
        private static string GetErrorMessage(string expectedVesion, string currentVersion, bool isSupportedVersion)
        {
            if (isSupportedVersion)
                return $"Version \"{currentVersion}\" is the incorrect export file version. Version \"{expectedVesion}\" is required.\nPlease or contact your administrator.";
            
            return $"Version \"{currentVersion}\" is not supported, please contact your administrator.";
        }

        public string ExpectedVesion => _expectedVesion;

        public string CurrentVersion => _currentVersion;

        public bool IsSupportedVersion => _isSupportedVersion;
    }
}
