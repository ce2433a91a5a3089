/*
 * StartingFromTrainingWindow is a training window that begins at a given date and time, written as
 * an XML attribute. Two windows are equal when their StartingFrom values are equal, and the hash
 * code comes from the same value.
 */
#region

using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    #region Using Directives

    #endregion

    public sealed class StartingFromTrainingWindow : TrainingWindow
    {
        #region Constants and Fields

        private DateTime _startingFrom;

        #endregion



        #region Public Properties

        [DataMember]
        [XmlAttribute]
        public DateTime StartingFrom
        {
            get { return _startingFrom; }
            set { _startingFrom = value; }
        }

        #endregion

        public bool Equals(StartingFromTrainingWindow other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // DateTime.Equals compares ticks only and ignores Kind, so a UTC and a local value
            // with the same ticks count as equal. The hash code agrees with that.
            return other._startingFrom.Equals(_startingFrom);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (StartingFromTrainingWindow)) return false;
            return Equals((StartingFromTrainingWindow) obj);
        }

        public override int GetHashCode()
        {
            return _startingFrom.GetHashCode();
        }
    }
}
