/*
 * Work that runs against a progress callback. It supplies a default title, status message and
 * indicator maximum, and exposes an Error exception.
 */
using System;

namespace IxbeDor.Insight.Common.Tools
{
    public interface IProcessingTarget
    {
        void Execute(IProcessingCallBack callBack);

        string GetDefaultTitle();

        string GetDefaultStatusMessage();

        int GetMaxIndicatorValue();

        bool IsPercentView { get; }

        Exception Error { get; }
    }
}
