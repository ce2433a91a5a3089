/*
 * Lists predefined function names, and for each function its argument names; out values tell
 * whether the arguments form an array and give the array item's name.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.PredefinedKPIFunctions
{
    public interface IPredefinedFunctionManager
    {
        List<string> GetMethods();

        List<string> GetArgumentNames(string functionName, out bool isArray, out string arrayItemName);
    }
}
