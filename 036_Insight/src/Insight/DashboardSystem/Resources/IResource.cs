namespace Insight.DashboardSystem.Resources
{
    /// <summary>
    /// Marks a resource class whose public string fields are named after the members of the enum
    /// T, so ResourceHelper.GetValue can look a text up by an enum value.
    /// </summary>
    public interface IResource<T>
    {
    }
}
