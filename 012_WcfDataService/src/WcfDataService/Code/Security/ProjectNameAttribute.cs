using System;

namespace WcfDataService.Code.Security
{
    /// <summary>
    /// Usually used to specify operation parameter that accepts project name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ProjectNameAttribute : Attribute
    {}
}
