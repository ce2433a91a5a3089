using System;
using IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration;

namespace IxbeDor.Insight.DataDefs.DataBaseMappingCodeGeneration
{
    /// <summary>
    /// Names of generated classes and of the files they are saved to.
    /// </summary>
    public static class MappingGenerationNamesProvider
    {
        /// <summary>
        /// The document name made a C# identifier, followed by the base class name, e.g.
        /// "Sales_data_BaseEventMapperGeneratedClass".
        /// </summary>
        public static string GetMapperGeneratedClassName(string documentName, Type baseType)
        {
            return CodeGenerator.RemoveInvalid_CSharpTypeName_Symbols(string.IsNullOrEmpty(documentName) ? "Mapper" : documentName)
                   + "_" + baseType.Name;
        }

        /// <summary>
        /// File name (without ".cs") for the class generated from name.
        /// </summary>
        public static string GetGeneratedFileName(string name, Type baseType)
        {
            return GetMapperGeneratedClassName(name, baseType);
        }
    }
}
