/*
 * Holds this module's shared logger type and its namespace URN constant.
 */
using System;

namespace IxbeDor.Insight.DataProcessing
{
    public static class DataProcessingModel
    {
        public static Type LoggerType { get; } = typeof(DataProcessingModel);

        public const string Namespace = "urn:ixbedor:insight:data-processing";
    }
}
