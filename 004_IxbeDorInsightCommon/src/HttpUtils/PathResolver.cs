namespace IxbeDor.Insight.Common.HttpUtils
{
    /// <summary>
    /// Maps a site URL to the file it stands for (on a web server: Server.MapPath).
    /// </summary>
    public abstract class PathResolver
    {
        public abstract string ResolvePath(string url);
    }
}
