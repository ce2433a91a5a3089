/*
 * Checks that FileStorageManager still returns a usable path for a connection string when its
 * storage provider cannot give a local path. The test swaps a read-only provider into
 * GlobalServiceProvider and asks for a file's path. It then reads the file at that path and
 * compares it with what the provider returned. Finally it puts the earlier provider back and
 * removes its temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileStorage;
using Xunit;

namespace Insight.Tests.DataDefs
{
    public class FileStorageManagerTests
    {
        /// <summary>A storage whose files have no local path (as in the cloud): it only reads.</summary>
        private class RemoteStorage : IFileStorageProvider
        {
            /// <summary>
            /// Returning false here is what makes the manager copy the file locally instead of
            /// handing out the provider's own path.
            /// </summary>
            public bool CanUsePathAsConnString => false;
            public string DefaultLocalTempPath { get; set; }
            /// <summary>
            /// Every read returns the same fixed contents, whatever file is asked for. All other
            /// members throw, so the test fails if the manager calls any of them.
            /// </summary>
            public byte[] Read(IFilePathSettings filePathSettings, EStorageContainerType container, string filename, string subFolder = "") => Encoding.UTF8.GetBytes("North;15");
            public string Save(IFilePathSettings filePathSettings, EStorageContainerType container, string filename, byte[] uploadData, bool append, string subFolder = "", bool allowFullPath = true) => throw new NotSupportedException();
            public bool IsFileExist(IFilePathSettings filePathSettings, EStorageContainerType container, string filename) => throw new NotSupportedException();
            public IEnumerable<ItemInfo> GetDirectoryItems(IFilePathSettings filePathSettings, EStorageContainerType container, string subdirectory = "", bool allowFullPath = true) => throw new NotSupportedException();
            public void Delete(IFilePathSettings filePathSettings, EStorageContainerType container, string filename, string subFolder = "") => throw new NotSupportedException();
            public string GetFullPath(IFilePathSettings filePathSettings, EStorageContainerType container, string filename) => throw new NotSupportedException();
            public string GetBasePath(IFilePathSettings filePathSettings, EStorageContainerType container) => throw new NotSupportedException();
        }

        [Fact]
        public void AFileWithoutALocalPathIsCopiedWhereTheReturnedPathPoints()
        {
            GlobalServiceProvider.RegisterService<ISettingsManager>(new FileConfigurationSettingsManager());
            // The provider registered before the test is captured so it can be put back
            // afterwards.
            GlobalServiceProvider.TryGetService<IFileStorageProvider>(out var previous);
            // The folder name carries a fresh Guid, keeping this run's files apart from any other;
            // the test provider's temp path points there.
            var temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fsm-" + Guid.NewGuid().ToString("N"))).FullName;
            GlobalServiceProvider.RegisterService<IFileStorageProvider>(new RemoteStorage { DefaultLocalTempPath = temp });
            try
            {
                var path = new FileStorageManager(new FilePathSettings("p", "parser"), EStorageContainerType.DataSourceFile).GetPathForConnectionString("orders.csv");

                // The file at the returned path must hold exactly the contents Read returned.
                Assert.Equal("North;15", File.ReadAllText(path));
                File.Delete(Path.GetFileName(path));
            }
            finally
            {
                if (previous != null) GlobalServiceProvider.RegisterService(previous);
                Directory.Delete(temp, true);
            }
        }
    }
}
