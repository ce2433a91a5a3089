/*
 * Describes one log message: a level, a short text, a longer description, a timestamp and an
 * optional exception, serialized as a data contract. Every constructor chains into the
 * five-argument one. That constructor fills an empty short text from the exception message and an
 * empty description from its stack trace. The exception object has no data member, so only the
 * texts taken from it travel. Pid and AdditionInformation are set only through their properties.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    [DataContract]
    [SuppressMessage( "StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed." )]
    public class LogItem
    {
        public LogItem()
        {
        }

        /// <summary>
        /// exception must not be null, because its Message and StackTrace are read before the main
        /// constructor runs.
        /// </summary>
        public LogItem( EMessageLevel level, Exception exception )
            : this( level, exception.Message, exception.StackTrace, exception, EAdditionInfoType.None )
        {
        }

        public LogItem( EMessageLevel level, string shortDescription )
            : this( level, shortDescription, EAdditionInfoType.None )
        {
        }

        public LogItem( EMessageLevel level, string shortDescription, EAdditionInfoType type )
            : this( level, shortDescription, null, null, type )
        {
        }

        public LogItem( EMessageLevel level, string shortDescription, string description )
            : this( level, shortDescription, description, null, EAdditionInfoType.None )
        {
        }

        /// <summary>
        /// Chains to the overload below, so a null exception throws there.
        /// </summary>
        public LogItem( EMessageLevel level, string shortDescription, Exception exception )
            : this( level, shortDescription, exception, EAdditionInfoType.None )
        {
        }

        /// <summary>
        /// Passes exception.StackTrace as the description, so a null exception throws a
        /// NullReferenceException.
        /// </summary>
        public LogItem( EMessageLevel level, string shortDescription, Exception exception, EAdditionInfoType type )
            : this( level, shortDescription, exception.StackTrace, exception, type )
        {
        }

        public LogItem( EMessageLevel level, string shortDescription, string description, Exception exception )
            : this( level, shortDescription, description, exception, EAdditionInfoType.None )
        {
        }

        public LogItem( EMessageLevel level, string shortDescription, string description, Exception exception, EAdditionInfoType type )
        {
            _level = level;
            _shortDescription = shortDescription;
            _exception = exception;
            _description = description;

            // Only an empty short text is replaced. For example, passing "" with an exception
            // stores its message run through CommunicationUtils.ConvertToXML, while a non-empty
            // text is kept exactly as given.
            if ( string.IsNullOrEmpty( _shortDescription ) && _exception != null )
            {
                _shortDescription = CommunicationUtils.ConvertToXML( _exception.Message );
            }

            // Likewise, only an empty description is filled from the exception's stack trace.
            if ( string.IsNullOrEmpty( _description ) && _exception != null )
            {
                _description = CommunicationUtils.ConvertToXML( _exception.StackTrace );
            }

            _additionInformationType = type;
        }

        private Guid _pid;
        private EMessageLevel _level;
        private string _shortDescription = string.Empty;
        private string _description = string.Empty;
        /// <summary>
        /// Set to the local time when the item is constructed, and serialized along with it.
        /// </summary>
        private DateTime _time = DateTime.Now;

        [XmlIgnore]
        private Exception _exception;
        private EAdditionInfoType _additionInformationType;

        private string _additionInformation;

        [DataMember]
        public Guid Pid
        {
            get => _pid;
            set => _pid = value;
        }

        [DataMember]
        public EMessageLevel Level
        {
            get => _level;
            set => _level = value;
        }

        [DataMember]
        public string ShortDescription
        {
            get => _shortDescription;
            set => _shortDescription = value;
        }

        /// <summary>
        /// EmitDefaultValue false leaves Description out of the serialized form when it is null.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public string Description
        {
            get => _description;
            set => _description = value;
        }

        [DataMember]
        public DateTime Time
        {
            get => _time;
            set => _time = value;
        }

        [XmlIgnore]
        public Exception Exception
        {
            get => _exception;
            set => _exception = value;
        }

        /// <summary>
        /// Left out of the serialized form when it holds the enum's zero value.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public EAdditionInfoType AdditionInformationType
        {
            get => _additionInformationType;
            set => _additionInformationType = value;
        }

        /// <summary>
        /// Left out of the serialized form when it is null.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public string AdditionInformation
        {
            get => _additionInformation;
            set => _additionInformation = value;
        }
    }
}
