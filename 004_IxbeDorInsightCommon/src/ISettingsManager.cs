/*
 * Reads named settings as strings, reports an Azure flag, and finds the keys that match a
 * predicate.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.Common
{
    public interface ISettingsManager
    {
        string GetSetting( string name );
        string GetSetting( string name, string lastValue );
        bool IsAzure { get; } 
        IEnumerable<string> FindKeys( Func<string,bool> predicate );
    }
}
