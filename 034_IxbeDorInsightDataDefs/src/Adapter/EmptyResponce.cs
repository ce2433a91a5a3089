using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Answer of the scheduler to a command that returns nothing.
    /// </summary>
    [DataContract]
    public class EmptyResponce : TransportCommand
    {
    }
}
