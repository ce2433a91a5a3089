// Stand-in for Microsoft.WindowsAzure.ServiceRuntime.LocalResource (a local storage folder reserved
// for an Azure role instance).
namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public class LocalResource
    {
        internal LocalResource(string name, string rootPath, int maximumSizeInMegabytes)
        {
            Name = name;
            RootPath = rootPath;
            MaximumSizeInMegabytes = maximumSizeInMegabytes;
        }

        public string Name { get; }

        public string RootPath { get; }

        public int MaximumSizeInMegabytes { get; }
    }
}
