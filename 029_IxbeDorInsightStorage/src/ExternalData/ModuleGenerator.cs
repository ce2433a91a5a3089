using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.CSharp;

namespace IxbeDor.Insight.Storage.ExternalData
{
    /// <summary>
    /// Compiles generated C# sources (mapper classes) into an assembly image. The sources may use
    /// every assembly loaded in the application domain.
    /// </summary>
    public static class ModuleGenerator
    {
        public static byte[] CreateAssembly(IEnumerable<string> sources)
        {
            string outputPath = Path.Combine(Path.GetTempPath(), "GeneratedMappers_" + Guid.NewGuid().ToString("N") + ".dll");
            var parameters = new CompilerParameters
            {
                GenerateExecutable = false,
                GenerateInMemory = false,
                IncludeDebugInformation = false,
                OutputAssembly = outputPath
            };
            foreach (string location in GetReferences())
            {
                parameters.ReferencedAssemblies.Add(location);
            }

            try
            {
                using (var provider = new CSharpCodeProvider())
                {
                    CompilerResults results = provider.CompileAssemblyFromSource(parameters, sources.ToArray());
                    if (results.Errors.HasErrors)
                    {
                        var message = new StringBuilder("Can't compile generated classes:");
                        foreach (CompilerError error in results.Errors)
                        {
                            if (!error.IsWarning)
                            {
                                message.AppendLine().Append(error);
                            }
                        }
                        throw new ApplicationException(message.ToString());
                    }
                }
                return File.ReadAllBytes(outputPath);
            }
            finally
            {
                if (File.Exists(outputPath))
                {
                    File.Delete(outputPath);
                }
            }
        }

        /// <summary>
        /// Locations of the loaded assemblies, one per assembly name.
        /// </summary>
        private static IEnumerable<string> GetReferences()
        {
            var byName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                string location;
                try
                {
                    location = assembly.Location;
                }
                catch (NotSupportedException)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(location) && !byName.ContainsKey(assembly.GetName().Name))
                {
                    byName.Add(assembly.GetName().Name, location);
                }
            }
            return byName.Values;
        }
    }
}
