// Stand-in for Microsoft.Web.Administration.ManagedPipelineMode.
namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1
    }
}
