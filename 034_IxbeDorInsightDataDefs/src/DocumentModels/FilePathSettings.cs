/*
 * Holds the project and file parser root directories plus two flags. An instance is built either
 * from raw paths or from a project definition through Create.
 */
namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;

    using System;
    using System.IO;

    public sealed class FilePathSettings : IFilePathSettings
    {
        public bool CanCheckPath { get; set; } = true;
        public bool AllowFullPath { get; set; } = true;

        public FilePathSettings(string projectRootDirectory, string fileParserRootDirectory, string tenantFolder = null, bool allowFullPath = true)
        {
            // With a tenant folder, the project root is nested under it: tenant "t1" and root "p"
            // give "t1\p" on Windows. If projectRootDirectory is rooted, Path.Combine returns it
            // unchanged.
            ProjectRootDirectory = string.IsNullOrEmpty(tenantFolder) ? projectRootDirectory : Path.Combine(tenantFolder, projectRootDirectory);
            FileParserRootDirectory = fileParserRootDirectory;
            AllowFullPath = allowFullPath;
        }

        public string ProjectRootDirectory { get; }
        public string FileParserRootDirectory { get; }

        public static FilePathSettings Create(ProjectDefinition project, string tenantFolder = null, bool canCheckPath = true, bool allowFullPath = true)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            // CanCheckPath is not a constructor parameter, so it is set in an initializer after
            // construction. It is true when not given.
            return new FilePathSettings(project.ProjectRootDirectory, project.FileParserRootDirectory, tenantFolder, allowFullPath) { CanCheckPath = canCheckPath };
        }
    }
}
