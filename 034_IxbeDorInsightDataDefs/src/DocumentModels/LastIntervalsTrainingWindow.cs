/*
 * Defines a training window that covers the last IntervalsCount intervals, with value equality
 * over that count.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using Newtonsoft.Json;
using IxbeDor.Insight.Common.Annotations;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
   public sealed class LastIntervalsTrainingWindow : TrainingWindow
   {
      private int _intervalsCount;

      public LastIntervalsTrainingWindow()
      {
      }

      [System.Runtime.Serialization.DataMember]
      [XmlAttribute]
      public int IntervalsCount
      {
         get { return _intervalsCount; }
         set { _intervalsCount = value; }
      }

      public bool Equals(LastIntervalsTrainingWindow other)
      {
         if (ReferenceEquals(null, other)) return false;
         if (ReferenceEquals(this, other)) return true;
         // The count is the only state, so matching counts means equal windows.
         return other._intervalsCount == _intervalsCount;
      }

      public override bool Equals(object obj)
      {
         if (ReferenceEquals(null, obj)) return false;
         if (ReferenceEquals(this, obj)) return true;
         // The exact type check keeps other TrainingWindow variants from comparing equal.
         if (obj.GetType() != typeof(LastIntervalsTrainingWindow)) return false;
         return Equals((LastIntervalsTrainingWindow)obj);
      }

      public override int GetHashCode()
      {
         // The hash is the count itself; for example, 7 intervals hashes to 7.
         return _intervalsCount;
      }
   }
}
