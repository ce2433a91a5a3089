/*
 * A test outcome: passed, failed, or passed with a warning, and binary-serializable.
 */
using System;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    [Serializable]
    public enum ETestResult
    {
        Passed,
        Failed,
        PassedWithWarning
    }
}
