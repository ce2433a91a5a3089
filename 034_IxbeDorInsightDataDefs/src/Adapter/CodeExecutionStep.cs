/*
 * Extends the base execution step with a code string and an integer sleep time, both readable and
 * writable through plain properties.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    [Serializable]
    public class CodeExecutionStep : ExecutionStep
    {
        #region Private Variables

        private int _sleepTime;
        private string _code;

        #endregion

        #region Public Properties

        public CodeExecutionStep(Guid id, string name) : base(id, name) { }

        /// <summary>
        /// The parameterless constructor lets XmlSerializer create the step while deserializing.
        /// </summary>
        public CodeExecutionStep() { }

        public string Code
        {
            get => _code;

            set => _code = value;
        }

        /// <summary>
        /// With a default of 0, XmlSerializer leaves out the SleepTime attribute when the value is
        /// 0, and an absent attribute leaves it at 0.
        /// </summary>
        [DefaultValue(0)]
        [XmlAttribute("SleepTime")]
        public int SleepTime
        {
            get => _sleepTime;

            set => _sleepTime = value;
        }

        #endregion
    }
}
