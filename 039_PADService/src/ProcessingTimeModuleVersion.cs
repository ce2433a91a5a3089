/*
 * Records in the ProcessingTimeModuleVersion table of InsightData each module-and-version pair
 * whose sessions report document processing times. Once that pair is recorded, missing processing
 * times are set to 0. A static set of known pairs, loaded from the table and guarded by lockFlag,
 * keeps a pair from being written twice. SaveAndUpdateDocumentsIfNecessary builds the key and
 * checks the set without locking. If needed, it then reloads and writes under the lock, and
 * finally fills the session's documents.
 */
using IxbeDor.Insight.Common;
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataBaseManager;
using static PADService.h;

namespace PADService
{
    public class ProcessingTimeModuleVersion
    {
        /// <summary>
        /// Modules that take their version from KTMVersion; KCModules take it from KCVersion.
        /// Matching uses moduleEqual.
        /// </summary>
        public static string[] KTMModules = { "lci.mailroom", "galtarix.documentreview", "lci.mailroominst2", "galtarix.correction", "lci.validation", "lci.validation2", "lci.validation3", "lci.validation4", "lci.validation5", "galtarix.verification", "lci.kbmodule" };
        public static string[] KCModules = { "scan.exe", "qc.exe", "fp.exe", "index.exe", "verify.exe", "ocr.exe", "release.exe", "ops.exe", "kfxpdf.exe", "acirsa.exe" };
        /// <summary>
        /// Null until Load finds rows; replaced as a whole by each Load.
        /// </summary>
        private static HashSet<string> _versions = null;
        private static object lockFlag = new object();
        private class ProcessingTimeModuleVersionRecord
        {
            public string ModuleVersion;
            public string Module;
            public string Version;
        }
        /// <summary>
        /// Shared by all callers, so its buffers are cleared, filled and written only inside
        /// lockFlag.
        /// </summary>
        private static InsightDataDB.Writer ProcessingTimeModuleVersionWriter = new InsightDataDB.Writer("ProcessingTimeModuleVersion", "ModuleVersion");
        private static string GetModuleVersionString(Session20 s, out string moduleId, out string version)
        {
            version = "";
            moduleId = s.ModuleUniqueId.ToLower();
            // Ids are lowercased first, then only the last space-separated token is kept for .exe
            // ids, e.g. "Capture QC.exe" becomes "qc.exe".
            if (moduleId.EndsWith(".exe"))
            {
                var i = moduleId.LastIndexOf(' ');
                if (i >= 0)
                    moduleId = moduleId.Substring(i + 1);
            }
            foreach (var m in KTMModules)
                if (moduleEqual(moduleId, m))
                {
                    version = s.KTMVersion;
                    break;
                }
            // This loop runs second, so a match here replaces a version taken from the KTM list.
            foreach (var m in KCModules)
                if (moduleEqual(moduleId, m))
                {
                    version = s.KCVersion;
                    break;
                }
            // The key is the id and version joined by a colon, or the id alone when no version was
            // found.
            return version != "" ? moduleId + ":" + version : moduleId;
        }
        public static void SaveAndUpdateDocumentsIfNecessary(Session20 s)
        {
            if (s.Documents == null || s.Documents.Length == 0)
                return;
            // Only a Document20 with a processing time causes the pair to be recorded.
            var hasProcessingTime = false;
            foreach (var d in s.Documents)
            {
                var d20 = d as Document20;
                if (d20 != null)
                {
                    if (d20.ProcessingTime != null)
                    {
                        hasProcessingTime = true;
                        break;
                    }
                }
            }
            string moduleId, version;

            var moduleVersion = GetModuleVersionString(s, out moduleId, out version);
            // Reading the set without the lock gives a fast path for pairs that are already known.
            var ready = _versions != null && _versions.Contains(moduleVersion);
            if (hasProcessingTime && !ready)
            {
                // Set before the try, so documents are still zero-filled when the save fails and
                // is only logged.
                ready = true;
                try
                {
                    lock (lockFlag)
                    {
                        // Reloading under the lock picks up rows already in the table, so an
                        // existing pair is not inserted again.
                        Load();
                        if (_versions == null || !_versions.Contains(moduleVersion))
                        {
                            ProcessingTimeModuleVersionWriter.ClearBuffers();
                            ProcessingTimeModuleVersionWriter.Buffer(new ProcessingTimeModuleVersionRecord()
                            {
                                ModuleVersion = moduleVersion,
                                Module = moduleId,
                                Version = version
                            });
                            using (var conn = sql.Connection("InsightData"))
                            using (var tr = sql.Transaction(conn))
                            {
                                ProcessingTimeModuleVersionWriter.Write(tr);
                                tr.Commit();
                                // The set is updated only after the commit succeeds.
                                if (_versions == null)
                                    _versions = new HashSet<string>();
                                _versions.Add(moduleVersion);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to save processing time module version info");
                }
            }
            // If no document has a processing time and the pair is not yet known, the documents
            // are left as they are.
            if (!ready)
                return;
            foreach (var d in s.Documents)
            {
                var d20 = d as Document20;
                if (d20 != null)
                {
                    if (d20.ProcessingTime == null)
                        d20.ProcessingTime = 0;
                }
            }
        }
        private static Select _select = null;
        /// <summary>
        /// Replaces the set with the distinct ModuleVersion values and returns whether any were
        /// found. On error it logs, returns false and leaves the previous set in place. The Select
        /// is built once and reused.
        /// </summary>
        public static bool Load()
        {
            try
            {
                lock (lockFlag)
                {
                    if (_select == null)
                    {
                        _select = new Select("ProcessingTimeModuleVersion");
                        _select.AddColumn("ModuleVersion");
                        _select.Distinct = true;
                    }
                    var vp = new HashSet<string>();
                    var dt = sql.Table(_select, "InsightData");
                    for (int i = 0; i < dt.Rows.Count; i++)
                        vp.Add(h.str(dt.Rows[i], 0));
                    _versions = vp.Count > 0 ? vp : null;
                    return _versions != null;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to read processing time module version info");
                return false;
            }
        }
    }
}
