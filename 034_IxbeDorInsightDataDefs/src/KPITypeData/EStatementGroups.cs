/*
 * Bit flags pairing an aggregation (0x1 to 0x10, plus 0x400) with its source (0x20 to 0x200). For
 * example, Sum | Events is 0x21.
 */
using System;

namespace IxbeDor.Insight.DataDefs.KPITypeData
{
    [Flags]
    public enum EStatementGroups
    {
        None = 0x0,
        Sum = 0x1,
        Mean = 0x2,
        Number = 0x4,
        First = 0x8,
        Last = 0x10,
        CountDistinct = 0x400,
        Events = 0x20,
        Arrays = 0x40,
        Subprocesses = 0x80,
        Processes = 0x100,
        ProcessStates = 0x200,
    }
}
