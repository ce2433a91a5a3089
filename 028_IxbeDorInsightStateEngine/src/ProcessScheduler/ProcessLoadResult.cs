/*
 * Immutable, serializable summary of one process load: counts of successful and failed steps and
 * of created, updated, timed-out and deleted instances. The constructor rejects any negative
 * count, and the read-only properties return the stored fields.
 */
#region —————— Using Directives ——————

using System;
using System.Runtime.Serialization;

#endregion // Using Directives

namespace IxbeDor.Insight.StateEngine.ProcessScheduler
{
    /// <summary>
    /// The contract namespace and the member names below define the serialized shape, so renaming
    /// them changes what readers of stored or sent results see.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class ProcessLoadResult
    {
        /// <summary>
        /// Shared message text for every out-of-range argument reported by the constructor.
        /// </summary>
        private const string MessageValueShouldNotBeNegative = "Value should not be negative.";

        /// <summary>
        /// EmitDefaultValue false leaves a count out of the serialized data when it is zero; a
        /// member that is absent on reading leaves the field at zero, so the value still
        /// round-trips.
        /// </summary>
        [DataMember(Name = "SuccessfulSteps", EmitDefaultValue = false)]
        private readonly int successfulSteps;

        [DataMember(Name = "FailedSteps", EmitDefaultValue = false)]
        private readonly int failedSteps;

        [DataMember(Name = "CreatedInstances", EmitDefaultValue = false)]
        private readonly int createdInstances;

        [DataMember(Name = "UpdatedInstances", EmitDefaultValue = false)]
        private readonly int updatedInstances;

        [DataMember(Name = "TimedoutInstances", EmitDefaultValue = false)]
        private readonly int timedoutInstances;

        [DataMember(Name = "DeletedInstances", EmitDefaultValue = false)]
        private readonly int deletedInstances;

        /// <summary>
        /// One all-zero instance shared by every caller, which works because no member can change
        /// its fields.
        /// </summary>
        public static ProcessLoadResult Empty { get; } = new ProcessLoadResult(0, 0, 0, 0, 0, 0);

        /// <summary>
        /// Arguments are checked in declaration order and the first negative one is reported by
        /// name with its value; nothing is assigned until all six pass.
        /// </summary>
        public ProcessLoadResult(int successfulSteps, int failedSteps, int createdInstances, int updatedInstances,
                                 int timedoutInstances, int deletedInstances)
        {
            if (successfulSteps < 0)
            {
                throw new ArgumentOutOfRangeException("successfulSteps", successfulSteps,
                                                      MessageValueShouldNotBeNegative);
            }

            if (failedSteps < 0)
            {
                throw new ArgumentOutOfRangeException("failedSteps", failedSteps, MessageValueShouldNotBeNegative);
            }

            if (createdInstances < 0)
            {
                throw new ArgumentOutOfRangeException("createdInstances", createdInstances,
                                                      MessageValueShouldNotBeNegative);
            }

            if (updatedInstances < 0)
            {
                throw new ArgumentOutOfRangeException("updatedInstances", updatedInstances,
                                                      MessageValueShouldNotBeNegative);
            }

            if (timedoutInstances < 0)
            {
                throw new ArgumentOutOfRangeException("timedoutInstances", timedoutInstances,
                                                      MessageValueShouldNotBeNegative);
            }

            if (deletedInstances < 0)
            {
                throw new ArgumentOutOfRangeException("deletedInstances", deletedInstances,
                                                      MessageValueShouldNotBeNegative);
            }

            // Fields are readonly and set only here in code, so a result never changes after
            // construction; DataContractSerializer writes them directly when reading without
            // running this constructor.
            this.successfulSteps = successfulSteps;
            this.failedSteps = failedSteps;
            this.createdInstances = createdInstances;
            this.updatedInstances = updatedInstances;
            this.timedoutInstances = timedoutInstances;
            this.deletedInstances = deletedInstances;
        }

        /// <summary>
        /// The properties only return the fields and have no setters, so callers cannot alter a
        /// result.
        /// </summary>
        public int SuccessfulSteps
        {
            get { return successfulSteps; }
        }

        public int FailedSteps
        {
            get { return failedSteps; }
        }

        public int CreatedInstances
        {
            get { return createdInstances; }
        }

        public int UpdatedInstances
        {
            get { return updatedInstances; }
        }

        public int TimedoutInstances
        {
            get { return timedoutInstances; }
        }

        public int DeletedInstances
        {
            get { return deletedInstances; }
        }
    }
}
