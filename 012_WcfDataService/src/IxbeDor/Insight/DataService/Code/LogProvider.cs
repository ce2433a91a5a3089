/*
 * Packs logs into a zip archive held in memory. Storage operations are forwarded to the
 * ILogStorage service that is resolved when the LogProvider is created. GetZippedLogs asks that
 * storage for one result per log, writes each as an entry named after the result, and collects
 * every result's messages into the out list.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService;
using log4net;
using log4net.Appender;
using log4net.Layout;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace IxbeDor.Insight.DataService.Code
{
    public class LogProvider
    {
        /// <summary>
        /// Resolved once per LogProvider instance, so a service registered later is not picked up
        /// by an existing provider.
        /// </summary>
        readonly ILogStorage _storage = GlobalServiceProvider.GetService<ILogStorage>();

        public void RemoveLogs(List<ELogFilesType> logfiles, Common.TypeUtils.DateTimeInterval interval)
        {
            _storage.RemoveLogs(logfiles, interval);
        }

        public void FlushLogBuffers()
        {
            _storage.FlushBuffers();
        }

        public byte[] GetZippedLogs(List<ELogFilesType> logfiles, Common.TypeUtils.DateTimeInterval interval, out List<string> messages, string tenantId)
        {
            List<LogReaderResult> readerResults = _storage.GetLogs(logfiles, interval, tenantId);
            messages = new List<string>();
            using (MemoryStream memory = new MemoryStream())
            {
                // The archive writes its central directory only when disposed. leaveOpen is false,
                // so the memory stream is closed at that point. ToArray still works on a closed
                // MemoryStream, which is why the bytes are read after this block.
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Update, false))
                {
                    foreach (LogReaderResult readerResult in readerResults)
                    {
                        messages.AddRange(readerResult.Messages);
                        // CreateEntry does not reject duplicates, so two results with the same
                        // Name yield two entries with the same "Name.log" path.
                        var zipArchiveEntry = zip.CreateEntry(readerResult.Name + ".log");
                        // ASCII encoding replaces any non-ASCII character in the log text with
                        // '?'.
                        using (var mem = new MemoryStream(Encoding.ASCII.GetBytes(readerResult.Logs.ToString())))
                        using (var wrt = zipArchiveEntry.Open())
                        {
                            mem.CopyTo(wrt);
                        }
                    }
                }

                return memory.ToArray();
            }
        }
    }
}
