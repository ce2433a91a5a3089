/*
 * TrainingWindow is an abstract base with no members for the training window choices. The
 * KnownType and XmlInclude lists name its three subclasses, so both serializers can read and write
 * them polymorphically.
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

    [Serializable]
    [KnownType(typeof (AllDataTrainingWindow))]
    [KnownType(typeof (LastIntervalsTrainingWindow))]
    [KnownType(typeof (StartingFromTrainingWindow))]
    [XmlInclude(typeof (AllDataTrainingWindow))]
    [XmlInclude(typeof (LastIntervalsTrainingWindow))]
    [XmlInclude(typeof (StartingFromTrainingWindow))]
    [DataContract]
    public abstract class TrainingWindow
    {
    }
}
