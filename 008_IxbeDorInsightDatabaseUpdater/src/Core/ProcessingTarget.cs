/*
 * Wraps a DBVersionUpdater as a processing target so a progress runner can run the database
 * update. The overall indicator is sized by the updater's step count, while the per-item indicator
 * tops out at one.
 */
using System;
using IxbeDor.Insight.Common.Tools;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
    public class ProcessingTarget : ICompositeProcessingTarget, IProcessingTarget
    {
        private readonly string _defaultCaption;

        private readonly DBVersionUpdater _updater;

        public ProcessingTarget(DBVersionUpdater aUpdater, string aDefaultCaption)
        {
            _updater = aUpdater;
            _defaultCaption = aDefaultCaption;
        }

        public string GetDefaultOverallStatusMessage()
        {
            return "";
        }

        public int GetMaxOverallIndicatorValue()
        {
            // Read from the updater on each call, not cached at construction.
            return _updater.UpdateStepsCount;
        }

        public void Execute(IProcessingCallBack aProcessingCallBack)
        {
            // The callback goes straight to UpdateDB, which drives any progress reporting.
            _updater.UpdateDB(aProcessingCallBack);
        }

        public string GetDefaultTitle()
        {
            return _defaultCaption;
        }

        public string GetDefaultStatusMessage()
        {
            return "";
        }

        public int GetMaxIndicatorValue()
        {
            return 1;
        }

        public bool IsPercentView => true;

        public Exception Error => null;
    }
}
