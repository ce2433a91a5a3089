/*
 * Marks a SQL function as standard or aggregative, as read through
 * ISQLFunctionDefinition.FunctionType.
 */
using System;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DBCore;

[Serializable]
[Translatable]
public enum EFunctionType
{
    Standard,
    Aggregative
}
