/*
 * Describes one input of a model: its kind, the referenced document for Metric kinds, a count, and
 * the lag settings that place it in time. Instances serialize through both data contracts and XML
 * attributes, sort by kind and then by referenced document name, and compare equal by kind and,
 * for Metric, by document reference alone, so Count and the lag settings never affect ordering,
 * equality or hashing. Clone gives a shallow copy.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;

#endregion

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    ///   Defines a model regressor
    /// </summary>
    [Serializable]
    [DataContract]
    public class Regressor : IComparable<Regressor>, IComparable, ICloneable
    {
        /// <summary>
        /// Type stays at the enum's default value under the parameterless constructor, while the
        /// lag fields start at one Day1 interval with a width of 1.
        /// </summary>
        private ERegressorType _type;
        private DocumentReferenceBase _documentId;
        private int _count;
        private ETimeInterval _lagIntervalType = ETimeInterval.Day1;
        private int _lagIntervalCount = 1;
        private int _lagWidth = 1;

        #region Constructors

        public Regressor()
        {
        }

        public Regressor(ERegressorType type)
        {
            _type = type;
        }

        #endregion

        /// <summary>
        ///   Regressor kind
        /// </summary>
        [DataMember]
        [XmlAttribute("RegressorType")]
        public ERegressorType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        ///   Id of Metric (Type == Metric)
        /// </summary>
        [DataMember]
        public DocumentReferenceBase DocumentId
        {
            // This property carries no XmlAttribute, so XmlSerializer writes it as a child element
            // rather than as an attribute.
            get { return _documentId; }
            set { _documentId = value; }
        }

        /// <summary>
        ///   Attached docs count
        /// </summary>
        [DataMember]
        [XmlAttribute("Count")]
        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        /// <summary>
        ///   Lag interval kind
        /// </summary>
        [DataMember]
        [XmlAttribute("LagIntervalType")]
        public ETimeInterval LagIntervalType
        {
            get { return _lagIntervalType; }
            set { _lagIntervalType = value; }
        }

        /// <summary>
        ///   Count of lags
        /// </summary>
        [DataMember]
        [XmlAttribute("LagIntervalCount")]
        public int LagIntervalCount
        {
            get { return _lagIntervalCount; }
            set { _lagIntervalCount = value; }
        }

        /// <summary>
        ///   Specifies the number of subsequent time intervals representing it as a regressor
        /// </summary>
        [DataMember]
        [XmlAttribute("LagWidth")]
        public int LagWidth
        {
            get { return _lagWidth; }
            set { _lagWidth = value; }
        }

        #region IComparable<Regressor> Members

        /// <summary>
        /// other must be non-null, and for two Metric regressors both DocumentId values must be
        /// non-null, since their Name is read. Kinds order by the enum comparer, Metric ties break
        /// on a culture-sensitive name comparison, and any other equal kinds compare as 0.
        /// </summary>
        public int CompareTo(Regressor other)
        {
            if (Type != other.Type)
                return Comparer<ERegressorType>.Default.Compare(Type, other.Type);
            if (Type == ERegressorType.Metric)
                return Comparer<string>.Default.Compare(DocumentId.Name, other.DocumentId.Name);
            return 0;
        }

        int IComparable.CompareTo(object obj)
        {
            // The cast throws for an object that is not a Regressor.
            return CompareTo((Regressor) obj);
        }

        #endregion

        #region Equals

        public bool Equals(Regressor other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (Type != other.Type) return false;
            if (Type == ERegressorType.Metric)
                return DocumentId == other.DocumentId;

            return true;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (Regressor)) return false;
            return Equals((Regressor) obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same fields Equals checks: the kind, plus the document reference for
            // Metric, which must then be non-null.
            if (Type == ERegressorType.Metric)
                return (_documentId.GetHashCode()*397) ^ _type.GetHashCode();
            return _type.GetHashCode();
        }

        #endregion

        #region Clone

        public Regressor Clone()
        {
            // MemberwiseClone copies the fields, so the clone shares the same DocumentId object
            // with the original.
            return (Regressor) MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
