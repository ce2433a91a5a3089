/*
 * Progress sink with two levels, a step level and an overall level, each with its own status
 * message, maximum and current indicator value. IsPercent and OverallStatusVisible can only be
 * written, while Cancelled is the one flag that can also be read.
 */
using System;

namespace IxbeDor.Insight.Common.Tools
{
    public interface IProcessingCallBack
    {
        void SetTitle(string title);

        void SetOverallStatusMessage(string overallStatus);

        void SetStatusMessage(string status);

        void SetMaxIndicatorValue(int maxValue);

        void SetCurrentIndicatorValue(int current);

        void SetOverallMaxIndicatorValue(int overallMaxValue);

        void SetCurrentOverallIndicatorValue(int current);

        bool IsPercent { set; }
        bool OverallStatusVisible { set; }

        bool Cancelled { get; set; }

        void SetErrorMessage(string errorMessage);

        void SetComplete(bool complete);

        void Reset();

        Guid GetId();
    }
}
