using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    /// <summary>
    /// One stage of a simple test run: how many steps passed through it, their total time and
    /// the stage's state, plus the steps themselves.
    /// </summary>
    [DataContract]
    public class TestStage
    {
        private List<TestStepPassed> _steps = new List<TestStepPassed>();

        public TestStage(string name, string caption)
            : this(name, caption, true)
        {
        }

        /// <summary>
        /// isPredefined is false for a stage created when its step arrives (the final status).
        /// </summary>
        public TestStage(string name, string caption, bool isPredefined)
        {
            Name = name;
            Caption = caption;
            IsPredefined = isPredefined;
            State = TestStepState.Empty;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public bool IsPredefined { get; set; }

        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public long TimeTiks { get; set; }

        [DataMember]
        public TestStepState State { get; set; }

        [DataMember]
        public List<TestStepPassed> Steps
        {
            get { return _steps; }
            set { _steps = value ?? new List<TestStepPassed>(); }
        }
    }
}
