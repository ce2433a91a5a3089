/*
 * Exposes node settings read from the application settings. The two performance switches are read
 * on every access. The service port is computed once on first use and then cached. A nonzero
 * custom port wins; otherwise the default port is used, raised by a number built from the major
 * and minor version when the build or revision is nonzero.
 */
using System;
using System.Diagnostics;

using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.Node
{
   public static class NodeConfiguration
   {
      static readonly Lazy<ushort> ServicePortLazy = Lazy.Create(() => GetServicePort());

      public static ushort ServicePort { [DebuggerStepThrough] get { return ServicePortLazy.Value; } }

      // Performance Optimization for Pivot KPIs
      public static bool UseRecordFastCalculation { [DebuggerStepThrough] get { return Properties.Settings.Default.UseRecordFastCalculation; } }

      // Performance Optimization for Hash-Joins
      public static bool UseHashJoin { [DebuggerStepThrough] get { return Properties.Settings.Default.UseHashJoins; } }

      static ushort GetServicePort()
      {
         Properties.Settings settings = Properties.Settings.Default;

         if (settings.CustomServicePort == 0)
         {
            Version version = BAMConfiguration.GetVersion();

            if ((version.Build != 0) || (version.Revision != 0))
            {
               var culture = System.Globalization.CultureInfo.InvariantCulture;
               // ReSharper disable once PossibleNullReferenceException
               ushort versionNumber = ushort.Parse(version.Major.ToString(culture) + version.Minor.ToString(culture), culture);
               return (ushort)(settings.DefaultServicePort + versionNumber);
            }

            return settings.DefaultServicePort;
         }

         return settings.CustomServicePort;
      }
   }
}
