/*
 * Converts request values into the typed values that reader parameters use: a lane caption choice
 * becomes a nullable time-statistics kind, and a drill-down string becomes a value typed by its
 * key's kind. A nested provider returns null for every service request. Both conversions are
 * static and share no state, so they can be called in any order.
 */
using System;
using System.Data.SqlClient;
using System.IO.Compression;
using System.ServiceModel;
using System.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.ImportExport.Toolkit;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage;
using MathNet.Numerics.Distributions;
using Microsoft.SqlServer.Types;
using Microsoft.WindowsAzure.ServiceRuntime;
using Newtonsoft.Json;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataDefs;
using Microsoft.AnalysisServices.AdomdClient;
using WcfDataService.Code;

namespace WcfDataService.Code
{
    internal sealed partial class ReaderParametersBuilder
    {
        private sealed class EmptyServiceProvider : IServiceProvider
        {
            /// <summary>
            /// Single shared instance; the private constructor keeps it the only one.
            /// </summary>
            public static IServiceProvider Value { get; } = new EmptyServiceProvider();

            private EmptyServiceProvider()
            {
            }

            /// <summary>
            /// Answers every service type with null, for callers that need an IServiceProvider but
            /// nothing to resolve.
            /// </summary>
            public object GetService(System.Type serviceType)
            {
                return null;
            }
        }

        /// <summary>
        /// Each caption that names a time category maps to its statistics kind, for example All to
        /// Both. Captions outside the listed cases throw, so adding a caption value requires a case
        /// here.
        /// </summary>
        internal static TimeStatisticsKind? GetTimeStatisticsKind(ELaneCaptionType data)
        {
            switch (data)
            {
                case ELaneCaptionType.All:
                    return TimeStatisticsKind.Both;

                case ELaneCaptionType.Wait:
                    return TimeStatisticsKind.WaitingTime;

                case ELaneCaptionType.Process:
                    return TimeStatisticsKind.ProcessingTime;

                case ELaneCaptionType.Setup:
                    return TimeStatisticsKind.SetupTime;

                case ELaneCaptionType.Maintenance:
                    return TimeStatisticsKind.MaintenanceTime;

                case ELaneCaptionType.BreakDown:
                    return TimeStatisticsKind.BreakDownTime;

                case ELaneCaptionType.NoLaborNoOfAgents:
                    return TimeStatisticsKind.NoLaborCapacity;

                // These captions show no time value, so the caller gets null rather than a kind.
                case ELaneCaptionType.None:
                case ELaneCaptionType.Name:
                    return null;

                default:
                    throw new InvalidOperationException($"Unsupported {nameof(ELaneCaptionType)}: {data}.");
            }
        }

        internal static object ParseDrillDownValue(DrillDownKey key, string value)
        {
            switch (key.Kind)
            {
                // Passed through unchanged, including null or empty strings.
                case DrillDownKind.String:
                    return value;

                case DrillDownKind.Guid:
                    // Null or empty means no value; any other text must parse strictly, so "abc"
                    // throws FormatException.
                    if (string.IsNullOrEmpty(value))
                        return null;
                    return Guid.Parse(value);

                case DrillDownKind.Boolean:
                    if(string.IsNullOrEmpty(value))
                        return null;
                    // Boolean.Parse ignores case, so "TRUE" and "false" both parse; other text
                    // throws.
                    return Boolean.Parse(value);

                default:
                    // DrillDownKey supplies the exception for kinds this switch does not handle.
                    throw DrillDownKey.UnsupportedKind(key);
            }
        }
    }
}
