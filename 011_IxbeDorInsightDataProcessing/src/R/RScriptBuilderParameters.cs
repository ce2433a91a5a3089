/*
 * Holds the option set for building R scripts: whether to hide sensitive data, add comments or log
 * to output, plus a read-only map from object ids to model file strings. Instances are immutable
 * and are made only through the two Create methods. The second Create derives a variant from an
 * existing instance, overriding only the values passed.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxbeDor.Insight.DataProcessing.R
{
    public sealed class RScriptBuilderParameters
    {        
        private RScriptBuilderParameters(bool hideSensitiveData = true, bool addComments = false, IEnumerable<KeyValuePair<ObjectId, string>> modelFiles = null, bool logToOutput = false)
        {
            HideSensitiveData = hideSensitiveData;
            AddComments = addComments;
            ModelFiles = modelFiles.ToReadOnlyDictionary();
            LogToOutput = logToOutput;
        }

        public bool HideSensitiveData { get; }

        public bool AddComments { get; }

        public bool LogToOutput { get; }

        public ReadOnlyDictionary<ObjectId, string> ModelFiles { get; }

        public static RScriptBuilderParameters Create(bool hideSensitiveData = false, bool addComments = false, IEnumerable<KeyValuePair<ObjectId, string>> modelFiles = null, bool logToOutput = false)
        {
            return new RScriptBuilderParameters(hideSensitiveData, addComments, modelFiles, logToOutput);
        }

        /// <summary>
        /// Each null argument falls back to the matching value of other, so callers pass only what
        /// should change.
        /// </summary>
        public static RScriptBuilderParameters Create(RScriptBuilderParameters other, bool? hideSensitiveData = null, bool? addComments = null, IEnumerable<KeyValuePair<ObjectId, string>> modelFiles = null, bool? logToOutput = null)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            if (hideSensitiveData == null && addComments == null && modelFiles == null && logToOutput == null)
            {
                // With nothing to override, the same instance is returned instead of an equal
                // copy.
                return other;
            }

            return new RScriptBuilderParameters(
                hideSensitiveData ?? other.HideSensitiveData, 
                addComments ?? other.AddComments, 
                modelFiles ?? other.ModelFiles,
                logToOutput ?? other.LogToOutput);
        }        
    }
}
