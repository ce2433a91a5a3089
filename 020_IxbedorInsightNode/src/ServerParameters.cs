using System.Runtime.Serialization;

namespace Ixbedor.Insight.Node
{
    /// <summary> Represent computer parameters. </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class  ServerParameters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServerParameters"/> class.
        /// </summary>
        /// <param name="processorCount">Number of available processors on a server.</param>
        /// <param name="availableMemory">Approximate number of available bytes of memory.</param>
        public ServerParameters(int processorCount, ulong availableMemory)
        {
            // Values are stored as given, with no range check; a zero processor count or zero
            // memory is accepted.
            this.ProcessorCount = processorCount;
            // Private setters keep the object read-only for callers while DataContract
            // serialization can still set the members.
            this.AvailableMemory = availableMemory;
        }

        /// <summary>
        /// Gets the number processors available for the server.
        /// </summary>
        /// <value>The number of processors.</value>
        [DataMember]
        public int ProcessorCount { get; private set; }

        /// <summary>
        /// Gets the approximate number of bytes of memory available on the server.
        /// </summary>
        /// <value>The amount of memory, in bytes.</value>
        [DataMember]
        public ulong AvailableMemory { get; private set; }
    }
}
