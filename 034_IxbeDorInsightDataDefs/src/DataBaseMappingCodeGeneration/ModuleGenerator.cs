using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using Microsoft.CSharp;

namespace IxbeDor.Insight.DataDefs.DataBaseMappingCodeGeneration
{
    /// <summary>
    /// Compiles generated source texts into one assembly (C# compiler of the framework, on Mono
    /// mcs) and gives back its bytes for Assembly.Load. The assemblies loaded in the process are
    /// referenced, so generated code can use every type the application has.
    /// </summary>
    public static class ModuleGenerator
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ModuleGenerator));

        private static readonly string[] FrameworkAssemblies =
        {
            "System.dll", "System.Core.dll", "System.Data.dll", "System.Xml.dll", "System.Xml.Linq.dll",
            "System.Runtime.Serialization.dll", "Microsoft.CSharp.dll"
        };

        public static byte[] CreateAssembly(IEnumerable<string> sources)
        {
            var sourceList = (sources ?? Enumerable.Empty<string>()).Where(source => !string.IsNullOrEmpty(source)).ToArray();
            // No source (no record to map) gives an assembly without types: an empty set of mappers.
            if (sourceList.Length == 0)
                sourceList = new[] { "// no generated classes" };

            var outputPath = Path.Combine(Path.GetTempPath(), "InsightGenerated_" + Guid.NewGuid().ToString("N") + ".dll");
            var parameters = new CompilerParameters
            {
                GenerateExecutable = false,
                GenerateInMemory = false,
                IncludeDebugInformation = false,
                OutputAssembly = outputPath,
                TreatWarningsAsErrors = false,
                CompilerOptions = "/optimize"
            };
            foreach (var reference in GetReferences())
                parameters.ReferencedAssemblies.Add(reference);

            try
            {
                using (var provider = new CSharpCodeProvider())
                {
                    var results = provider.CompileAssemblyFromSource(parameters, sourceList);
                    var errors = results.Errors.Cast<CompilerError>().Where(error => !error.IsWarning).ToList();
                    if (errors.Count > 0)
                    {
                        var message = new StringBuilder("Generated code does not compile:");
                        foreach (var error in errors)
                            message.AppendLine().AppendFormat("({0},{1}): {2} {3}", error.Line, error.Column, error.ErrorNumber, error.ErrorText);
                        Logger.Error(message.ToString());
                        throw new InvalidOperationException(message.ToString());
                    }
                    return File.ReadAllBytes(outputPath);
                }
            }
            finally
            {
                try
                {
                    if (File.Exists(outputPath))
                        File.Delete(outputPath);
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// The framework assemblies generated code needs and every assembly of the process that
        /// has a file (the first file of a name wins).
        /// </summary>
        private static IEnumerable<string> GetReferences()
        {
            var names = new HashSet<string>(FrameworkAssemblies, StringComparer.OrdinalIgnoreCase);
            var result = new List<string>(FrameworkAssemblies);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Concat(new[] { typeof(ModuleGenerator).Assembly }))
            {
                string location;
                try
                {
                    if (assembly.IsDynamic)
                        continue;
                    location = assembly.Location;
                }
                catch (NotSupportedException)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(location) || !File.Exists(location))
                    continue;
                var fileName = Path.GetFileName(location);
                if (fileName.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase) || !names.Add(fileName))
                    continue;
                result.Add(location);
            }
            return result;
        }
    }
}
