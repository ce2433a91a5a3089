/*
 * Two read-only root directory paths plus two settable path-handling switches.
 */
namespace IxbeDor.Insight.Common
{
    public interface IFilePathSettings
    {
        string FileParserRootDirectory { get; }
        string ProjectRootDirectory { get; }
        bool CanCheckPath { get; set; }
        bool AllowFullPath { get; set; }
    }
}
