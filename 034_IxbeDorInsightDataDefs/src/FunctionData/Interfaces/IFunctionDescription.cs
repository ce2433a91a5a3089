/*
 * Describes a function by its class name, assembly name and id, its result value type and its
 * argument array.
 */
using System;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.FunctionData.Interfaces
{
    public interface IFunctionDescription
    {
        string ClassName { get; }

        string AssemblyName { get; }

        Guid AssemblyId { get; }

        ETypeKind ValueType { get; }

        Argument[] Arguments { get; }
    }
}
