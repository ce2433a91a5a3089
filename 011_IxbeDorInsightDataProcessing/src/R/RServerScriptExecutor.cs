/*
 * Runs a generated R script in a separate RScript.exe process from the resolved R server folder.
 * Execute chooses between model generation, which serializes into a new model file and then
 * registers it through the model file dispatcher, and function calculation, which first fetches
 * the model files the functions reference. Both routes end in the private Execute, which builds
 * the script with the model paths, logs a commented masked copy when logging is on, writes the
 * real script to a temp file in the working directory and runs it. Text on standard error fails
 * the run with an RScriptException.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal sealed class RServerScriptExecutor : IRScriptExecutor
    {
        // Common Windows error codes
        private const int ERROR_FILE_NOT_FOUND = 2;

        private const string ScriptExecutable = "RScript.exe";

        public const string ScriptFilePrefix  = "Script";
        public const string ScriptFileExtension = "r";

        public RServerScriptExecutor(RServerEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            // RScript.exe is expected directly inside the server folder that settings or the
            // registry resolved.
            ExecutorPath = System.IO.Path.Combine(environment.ServerPath, ScriptExecutable);
            WorkingDirectory = environment.WorkingDirectory;
            ModelFileDispatcher = environment.ModelFileDispatcher;
        }

        private string ExecutorPath { get; }

        private string WorkingDirectory { get; }

        private RModelFileDispatcher ModelFileDispatcher { get; }

        public void Execute(IRScriptBuilder builder, LogWriter log = null)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // A script that generates a model runs only the model route; function calculation is
            // the other case.
            if (builder.Parameters.GeneratedModel != null)
            {
                ExecuteModelGeneration(builder, builder.Parameters.GeneratedModel, log);
            }
            else
            {
                ExecuteFunctionCalculation(builder, log);
            }
        }

        private void ExecuteModelGeneration(IRScriptBuilder builder, RScriptModelParameters modelParameters, LogWriter log = null)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (modelParameters == null)
            {
                throw new ArgumentNullException(nameof(modelParameters));
            }

            // The model file exists before the run so the script has a path to serialize into; it
            // is disposed once the model has been handed to the dispatcher.
            using (var modelFile = RModelFile.Create(modelParameters.ModelId, WorkingDirectory, modelParameters.GenerationTime, log))
            {
                var modelFiles = Sequence.Single(Pair.Create(modelFile.ModelId, modelFile.FilePath));
                Execute(builder, modelFiles, log);
                // An empty file after a run with no stderr output means nothing was serialized, so
                // the model is not registered.
                if (modelFile.IsEmpty)
                {
                    throw new DataProcessingException("No model was serialized", true, null);
                }

                ModelFileDispatcher.UpdateModel(builder.Parameters.Project, modelFile, modelParameters.DateTimeRange, modelParameters.GenerationTime, modelParameters.UserName, log);
            }
        }

        private void ExecuteFunctionCalculation(IRScriptBuilder builder, LogWriter log = null)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            RScriptParameters parameters = builder.Parameters;
            // Model IDs shared by several functions collapse into one set entry, so each model
            // file is fetched once.
            var modelIds = parameters.FunctionParameters.Where(function => function.ModelId != null)
                .Select(function => function.ModelId.Value).ToReadOnlyHashSet();
            using (var modelFiles = ModelFileDispatcher.GetModelFiles(parameters.Project, modelIds, log))
            {
                // Pairs of model ID and local path feed builderParameters.ModelFiles, which
                // LoadModelFromFile and the model save look up.
                var modelFileNames = modelFiles.Select(item => Pair.Create(item.ModelId, item.FilePath));
                Execute(builder, modelFileNames, log);
            }
        }

        private void Execute(IRScriptBuilder builder, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<ObjectId, string>> modelFileNames, LogWriter log = null)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // The executed copy has neither comments nor output logging.
            RScriptBuilderParameters builderParameters = RScriptBuilderParameters.Create(addComments: false, logToOutput: false, modelFiles: modelFileNames);
            if (log.IsEnabled())
            {
                // This commented copy with sensitive data hidden goes only to the log; the script
                // actually run is built separately below.
                RScript rScript = builder.Build(builderParameters, addComments: true, logToOutput: true, hideSensitiveData: true);
                string script = rScript.Join();
                log.Print($"/* Execute R script:{Environment.NewLine}{script}{Environment.NewLine}*/");
            }

            RScript finalRScript = builder.Build(builderParameters);
            string finalScript = finalRScript.Join();

            using (log.StartStopwatch("R script execution"))
            {
                // The file stays open for writing with read sharing throughout the run, which lets
                // RScript read it, and is deleted on disposal after the process output has been
                // read.
                using (TempFile scriptFile = CreateScriptFile(finalScript, WorkingDirectory, log))
                {
                    var startInfo = new ProcessStartInfo(ExecutorPath)
                    {
                        Arguments = $"\"{scriptFile.FilePath}\" --vanilla",
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        StandardErrorEncoding = GetErrorEncoding()
                    };

                    try
                    {
                        var rscriptProcess = Process.Start(startInfo);
                        if (rscriptProcess == null)
                        {
                            // Process.Start returns null when no new process was started.
                            throw new DataProcessingException($"Could not start process \"{ExecutorPath}\" for unknown reason.", clientMessage: "Could not start R script executor.", innerException: null);
                        }

                        // Stderr is read in the background while stdout is read to the end, so
                        // neither pipe can fill and block the script.
                        var stderrTask = rscriptProcess.StandardError.ReadToEndAsync();
                        string output = rscriptProcess.StandardOutput.ReadToEnd();
                        if (log.IsVerboseEnabled() && !String.IsNullOrEmpty(output))
                        {
                            log.Print($"/* RServer output:{Environment.NewLine}{output.TrimEnd()}{Environment.NewLine}*/");
                        }

                        string stderr = stderrTask.Result;
                        // Any stderr text, warnings included, fails the run. The error message
                        // carries the full script with the password and paths hidden.
                        if (!String.IsNullOrEmpty(stderr))
                        {
                            string fullScript = builder.Build(builderParameters, addComments: true, logToOutput: false, hideSensitiveData: true).Join();
                            RScriptException rScriptException = new RScriptException(RScriptException.FormatMessage(stderr, fullScript));
                            throw rScriptException;
                        }
                    }
                    catch (Win32Exception win32Exception) when (win32Exception.NativeErrorCode == ERROR_FILE_NOT_FOUND)
                    {
                        // Win32 error 2 from Process.Start means the executable path did not
                        // resolve; it is reported with a message meant for the client.
                        throw new DataProcessingException($"{ScriptExecutable} not found at {ExecutorPath}", clientMessage: "Could not start R script executor.", innerException: win32Exception);
                    }
                    catch (System.IO.FileNotFoundException fileNotFoundException)
                    {
                        throw new DataProcessingException($"{ScriptExecutable} not found at {ExecutorPath}", clientMessage: "Could not start R script executor.", innerException: fileNotFoundException);
                    }
                }
            }
        }

        private static TempFile CreateScriptFile(string script, string directory, LogWriter log = null)
        {
            // The script is written as UTF-8 bytes; if writing fails the temp file is disposed,
            // which deletes it, before the exception propagates.
            byte[] serializedScript = Encoding.UTF8.GetBytes(script);
            var scriptFile = TempFile.Create(directory, ScriptFilePrefix, ScriptFileExtension, FileAccess.Write, FileShare.Read, log);
            try
            {
                scriptFile.WriteAllBytes(serializedScript);
            }
            catch
            {
                scriptFile.Dispose();
                throw;
            }
            return scriptFile;
        }

        private static Encoding GetErrorEncoding()
        {
            // RScript's stderr is decoded with the ANSI code page of the current culture rather
            // than UTF-8.
            return Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ANSICodePage);
        }
    }
}
