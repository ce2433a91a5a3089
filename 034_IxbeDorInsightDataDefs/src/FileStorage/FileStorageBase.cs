/*
 * Produces a file name that matches no existing name. Each container type has a template with a
 * {0} slot. That slot is filled with an empty suffix, then 1, 2 and so on, until the result
 * matches no existing name exactly.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs.FileStorage
{
    public abstract class FileStorageBase
    {
        public const string LicensefilenameTemplate = "Ixbedor.Insight.License{0}.xml";

        /// <summary>
        /// This is rebuilt on every read, so it carries the current local time. The doubled braces
        /// leave a literal {0} slot.
        /// </summary>
        public string ReportFilenameTemplate =>
            $"Report ({DateTime.Now.ToString("MM.dd.yyyy HH-mm-ss")}){{0}}.pdf";

        private string GetFileTemplate(EStorageContainerType container)
        {
            switch (container)
            {
                case EStorageContainerType.License:
                    return LicensefilenameTemplate;
                case EStorageContainerType.Report:
                    return ReportFilenameTemplate;
                default:
                    return Guid.NewGuid() + "{0}";
            }
        }

        protected string GenerateUniqueFilename(EStorageContainerType container, IEnumerable<string> existedNames)
        {
            int offset = 0;
            var template = GetFileTemplate(container);
            // The names are put in a list once, because the loop below scans them again on every
            // try.
            var listOfNames = existedNames as IList<string> ?? existedNames.ToList();
            // Example: if "Ixbedor.Insight.License.xml" and "Ixbedor.Insight.License1.xml" exist,
            // offsets 0 and 1 match, and the loop stops at 2.
            while (listOfNames.Any(file => string.Compare(file, string.Format(template, offset == 0 ? "" : offset.ToString()), StringComparison.Ordinal) == 0))
            {
                ++ offset;
            }
            return string.Format(template, offset == 0 ? "" : offset.ToString());
        }
    }
}
