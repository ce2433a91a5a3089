/*
 * Two marker attributes without members: one applies to methods, the other to method parameters.
 */
using System;

namespace IxbeDor.Insight.DataService.Code.Security
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class WebMethodCanBeCachedAttribute : Attribute
    {
    }
    
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class SessionIdAttribute : Attribute
    {}
}
