/*
 * Base of every plan step, holding the id, name and active flag. Each constructor chains to the
 * parameterless one, so every construction path sets Active to true.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// A step of an execution plan; inactive steps are skipped when the plan runs.
    /// </summary>
    [DataContract]
    [Serializable]
    public abstract class ExecutionStep
    {
        protected ExecutionStep()
        {
            Active = true;
        }

        protected ExecutionStep(string name) : this()
        {
            Name = name;
        }

        protected ExecutionStep(Guid id, string name) : this(name)
        {
            Id = id;
        }

        [DataMember, XmlAttribute]
        public Guid Id { get; set; }

        [DataMember, XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Because of DefaultValue(true), XmlSerializer leaves the attribute out when Active is
        /// true. On reading, a missing attribute keeps the true set by the constructor, so the two
        /// values must stay equal.
        /// </summary>
        [DataMember, XmlAttribute]
        [DefaultValue(true)]
        public bool Active { get; set; }

        /// <summary>
        /// ToString returns Name and is null for a step without a name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
