/*
 * Defines a serializable family of forecast windows: an abstract base with three sealed variants,
 * one holding a count of intervals, one a time-interval period and one an end date. The base lists
 * every variant in KnownType and XmlInclude attributes, so that both DataContract serialization
 * and XmlSerializer can write a member typed as the base and read back the concrete variant. Each
 * variant gives value equality over its single field. Because of an exact-type check, two
 * different variants never compare equal. None of them overloads ==, so == still compares
 * references.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
   [Serializable]
   [System.Runtime.Serialization.KnownType(typeof(LastIntervalsForecastWindow))]
   [System.Runtime.Serialization.KnownType(typeof(UpToDateForecastWindow))]
   [System.Runtime.Serialization.KnownType(typeof(UpToPeriodEndForecastWindow))]
   [System.Runtime.Serialization.DataContract]
   [XmlInclude(typeof(LastIntervalsForecastWindow))]
   [XmlInclude(typeof(UpToDateForecastWindow))]
   [XmlInclude(typeof(UpToPeriodEndForecastWindow))]
   public abstract class ForecastWindow
   {
      /// <summary>
      /// Protected, so only the derived window classes can create an instance.
      /// </summary>
      protected ForecastWindow()
      {
      }
   }

   public sealed class LastIntervalsForecastWindow : ForecastWindow
   {
      /// <summary>
      /// Holds how many trailing intervals the window covers; it is read and written only through
      /// IntervalsCount.
      /// </summary>
      private int _intervalsCount;

      public LastIntervalsForecastWindow()
      {
      }

      [System.Runtime.Serialization.DataMember]
      [XmlAttribute]
      public int IntervalsCount
      {
         get { return _intervalsCount; }
         set { _intervalsCount = value; }
      }

      public bool Equals(LastIntervalsForecastWindow other)
      {
         if (ReferenceEquals(null, other)) return false;
         if (ReferenceEquals(this, other)) return true;
         // Two windows are equal when their counts match; the loaded object has no other state.
         return other._intervalsCount == _intervalsCount;
      }

      public override bool Equals(object obj)
      {
         if (ReferenceEquals(null, obj)) return false;
         if (ReferenceEquals(this, obj)) return true;
         // Uses an exact type comparison rather than "is", so an object of any other type,
         // including another window variant, is never equal.
         if (obj.GetType() != typeof(LastIntervalsForecastWindow)) return false;
         return Equals((LastIntervalsForecastWindow)obj);
      }

      public override int GetHashCode()
      {
         // The count itself serves as the hash, which stays consistent with Equals: a window of 12
         // intervals hashes to 12.
         return _intervalsCount;
      }
   }

   public sealed class UpToPeriodEndForecastWindow : ForecastWindow
   {
      private ETimeInterval _period;

      public UpToPeriodEndForecastWindow()
      {
      }

      [System.Runtime.Serialization.DataMember]
      [XmlAttribute]
      public ETimeInterval Period
      {
         get { return _period; }
         set { _period = value; }
      }

      public bool Equals(UpToPeriodEndForecastWindow other)
      {
         if (ReferenceEquals(null, other)) return false;
         if (ReferenceEquals(this, other)) return true;
         // The static object.Equals compares the boxed enum values, so two windows with the same
         // Period are equal.
         return Equals(other._period, _period);
      }

      public override bool Equals(object obj)
      {
         if (ReferenceEquals(null, obj)) return false;
         if (ReferenceEquals(this, obj)) return true;
         if (obj.GetType() != typeof(UpToPeriodEndForecastWindow)) return false;
         return Equals((UpToPeriodEndForecastWindow)obj);
      }

      public override int GetHashCode()
      {
         // Hashes the enum value, consistent with the Period comparison in Equals.
         return _period.GetHashCode();
      }
   }

   public sealed class UpToDateForecastWindow : ForecastWindow
   {
      private DateTime _endDate;

      public UpToDateForecastWindow()
      {
      }

      [System.Runtime.Serialization.DataMember]
      [XmlAttribute]
      public DateTime EndDate
      {
         get { return _endDate; }
         set { _endDate = value; }
      }

      public bool Equals(UpToDateForecastWindow other)
      {
         if (ReferenceEquals(null, other)) return false;
         if (ReferenceEquals(this, other)) return true;
         // DateTime.Equals compares ticks only, so two end dates with the same ticks but a
         // different DateTimeKind count as equal.
         return other._endDate.Equals(_endDate);
      }

      public override bool Equals(object obj)
      {
         if (ReferenceEquals(null, obj)) return false;
         if (ReferenceEquals(this, obj)) return true;
         if (obj.GetType() != typeof(UpToDateForecastWindow)) return false;
         return Equals((UpToDateForecastWindow)obj);
      }

      public override int GetHashCode()
      {
         // Hashes the same tick-based value that Equals compares.
         return _endDate.GetHashCode();
      }
   }
}
