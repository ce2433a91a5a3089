/*
 * Carries the result of a passed external test step: the execution arguments it was created with,
 * plus a settable long time value, both serialized as data members.
 */
using System.Runtime.Serialization;

using IxbeDor.Insight.Common;

using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    [DataContract]
    public class TestStepPassed
    {
        #region Private fields

        /// <summary>
        /// Readonly and assigned only by the constructor, so Args cannot be swapped after creation.
        /// </summary>
        private readonly TestExecutionArgs _args;

        private long _time;
        #endregion  Private fields

        #region Public Constructors
        public TestStepPassed(TestExecutionArgs args)
        {
            _args = args;
        }
        #endregion Public Constructors

        #region Public Properties
        /// <summary>
        /// Getter only, and JSON output omits type-name metadata for this property regardless of
        /// the serializer's global setting.
        /// </summary>
        [DataMember]
        [JsonProperty(TypeNameHandling = TypeNameHandling.None)]
        public TestExecutionArgs Args => _args;

        [DataMember]
        public long Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
            }
        }
        #endregion Public Properties
    }
}
