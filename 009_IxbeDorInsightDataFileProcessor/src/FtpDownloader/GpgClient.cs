/*
 * Runs the gpg command-line tool to decrypt downloaded files. Decrypt first imports the secret
 * keyring, then starts gpg in batch, loopback-pinentry mode, writes the passphrase to its standard
 * input, and streams its standard output into the target file while honouring cancellation. Every
 * run goes through ExecuteGpg, which collects standard error and treats a non-zero exit code as
 * failure unless a verify callback accepts that code and error text. Create resolves the
 * executable path and home folder.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO;
using IxbeDor.Insight.DataDefs.ApplicationProperties.Settings;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader
{
    internal sealed class GpgClient
    {
        private const string OptionPrefix = "--";
        private const string HomeOption = "home";
        private const string ImportOption = "import";
        private const string ListKeysOption = "list-keys";
        private const string BatchOption = "batch";

        /// <summary>
        /// Error-text fragments whose presence lets a non-zero gpg exit still count as success.
        /// </summary>
        private const string ImportErrorCheck = "already in secret keyring";
        private const string DecryptErrorCheck1 = "gpg: Can't check signature: public key not found";
        private const string DecryptErrorCheck2 = "gpg: WARNING: message was not integrity protected";

        private string GpgHome { get; }

        private string GpgPath { get; }

        private int WaitTimeout { get; }

        private int WriteBufferLength { get; }

        /// <summary>
        /// Only null is rejected; an empty home means Decrypt emits no --home option.
        /// </summary>
        public GpgClient(string gpgPath, string gpgHome, int waitTimeout, int writeBufferLength)
        {
            if (gpgPath == null)
                throw new ArgumentNullException(nameof(gpgPath));

            if (gpgHome == null)
                throw new ArgumentNullException(nameof(gpgHome));

            GpgPath = gpgPath;
            GpgHome = gpgHome;
            WaitTimeout = waitTimeout;
            WriteBufferLength = writeBufferLength;
        }

        public void Decrypt(string source, string target, string passPhrase, string secretKeyring, ICancellable cancellable)
        {
            ImportPrivateKey(secretKeyring);

            // --passphrase-fd 0 makes gpg read the passphrase from standard input, which
            // ExecuteGpg fills, and with no output option the decrypted data goes to standard
            // output.
            var options = $"{(!string.IsNullOrWhiteSpace(GpgHome) ? $"--home \"{Path.GetFullPath(GpgHome)}\"" : "")} --pinentry-mode=loopback --decrypt --batch --yes --passphrase-fd 0  \"{Path.GetFullPath(source)}\"";

            ExecuteGpg(GpgPath, options, process =>
            {
                // Standard output is copied to the target as it arrives and before WaitGpg is
                // called, so gpg is not left blocked on a full output pipe.
                process.StandardOutput.BaseStream.CopyTo(target, cancellable, WriteBufferLength);
            }, VerifyDecrypt, passPhrase);
        }

        private void ImportPrivateKey(string secretKeyring)
        {
            // Batch import of the keyring by its full path, with the home folder given as a full
            // path or as an empty value when none is set.
            var options = new StringBuilder()
                .AddOption(BatchOption, OptionPrefix)
                .SetExistingOption(HomeOption, string.IsNullOrEmpty(GpgHome) ? "" : Path.GetFullPath(GpgHome), OptionPrefix)
                .SetOption(ImportOption, Path.GetFullPath(secretKeyring), OptionPrefix)
                .ToString();

            // No callback and no standard input; the run is judged only by its exit code and
            // VerifyImport.
            ExecuteGpg(GpgPath, options, null, VerifyImport, null);
        }

        private bool VerifyImport(int exitCode, string errors)
        {
            // The already-in-keyring message means the key is present, so it counts as success.
            var isSuccess = errors.Contains(ImportErrorCheck);

            if (!isSuccess)
            {
                try
                {
                    // Otherwise it looks for eight uppercase letters or digits followed by a
                    // colon, so "ABCD1234:" yields "ABCD1234", and lists that key.
                    var keyId = Regex.Match(errors, "[A-Z0-9]{8,8}:").Value;
                    if (!string.IsNullOrEmpty(keyId))
                    {
                        keyId = keyId.Substring(0, 8);
                        var options = new StringBuilder()
                            .SetExistingOption(HomeOption, GpgHome, OptionPrefix)
                            .SetOption(ListKeysOption, keyId, OptionPrefix)
                            .ToString();

                        // With verify null, any non-zero exit from list-keys throws, and the catch
                        // below turns that into failure.
                        ExecuteGpg(GpgPath, options, null, null);
                        isSuccess = true;
                    }
                }
                catch (Exception)
                {
                    isSuccess = false;
                }
            }

            // Precedence makes this exitCode == 2 && (no error text | isSuccess): exit 2 with the
            // keyring message passes, and exit 1 never does.
            return exitCode == 2 && string.IsNullOrEmpty(errors) | isSuccess;
        }

        /// <summary>
        /// Accepts exit code 2 only when both messages appear (signature key not found and no
        /// integrity protection); any other error text fails the decrypt.
        /// </summary>
        private static bool VerifyDecrypt(int exitCode, string errors) => exitCode == 2 && !string.IsNullOrEmpty(errors) && errors.Contains(DecryptErrorCheck1) && errors.Contains(DecryptErrorCheck2);

        private delegate void ProcessCallback(Process process);

        private Process CreateGpg(string path, string options, bool redirectInput)
        {
            // Standard error is decoded with the current culture's OEM code page.
            var encoding = Encoding.GetEncoding(Thread.CurrentThread.CurrentCulture.TextInfo.OEMCodePage);
            // The working directory is the executable's folder, and standard input is redirected
            // only when a passphrase will be written.
            return new Process
            {
                StartInfo = new ProcessStartInfo(path, options)
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    WorkingDirectory = Path.GetDirectoryName(GpgPath),
                    StandardErrorEncoding = encoding,
                    RedirectStandardInput = redirectInput
                },
                EnableRaisingEvents = true
            };
        }

        private void WaitGpg(Process process)
        {
            // The same WaitTimeout applies to every wait; exceeding it throws TimeoutException.
            if (!process.WaitForExit(WaitTimeout))
                throw new TimeoutException();
        }

        private void KillGpg(Process process)
        {
            try
            {
                // Kills and then waits, so gpg has exited before the cancellation is rethrown; a
                // TimeoutException from the wait propagates instead.
                process.Kill();
                WaitGpg(process);
            }
            catch (NotSupportedException ex)
            {
                throw new GpgClientException(ex.Message, ex);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // The associated process has terminated.
            }
            catch (InvalidOperationException)
            {
                // No process is associated with this object.
            }
        }

        private void ExecuteGpg(string path, string options, ProcessCallback callback, Func<int, string, bool> verify, string inputString = null)
        {
            // An empty passphrase counts as none: standard input is not redirected and nothing is
            // written.
            var hasInputString = !string.IsNullOrEmpty(inputString);

            using (var process = CreateGpg(path, options, hasInputString))
            {
                var errors = new StringBuilder();
                // Non-empty error lines are gathered in the background and read as one string
                // after WaitGpg returns.
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                        errors.AppendLine(e.Data);
                };

                if (!process.Start())
                    throw new GpgClientException($"Gpg process \"{process.StartInfo.FileName}\" has not started.");

                // The passphrase is written once, followed by a newline.
                if (hasInputString)
                    process.StandardInput.WriteLine(inputString);

                // Error reading starts before the callback, so gpg cannot stall on a full error
                // pipe while standard output is copied.
                process.BeginErrorReadLine();

                if (callback != null)
                {
                    // callback code can throw exceptions if task is canceled 
                    try
                    {
                        callback(process);
                    }
                    catch (OperationCanceledException) // if canceled then kill gpg
                    {
                        // Cancellation surfaces from inside the copy; gpg is killed and the
                        // original exception is rethrown.
                        KillGpg(process);
                        throw; // rethrow
                    }
                }

                WaitGpg(process);

                var processErrors = errors.ToString();

                // Exit code 0 always passes; any other code fails unless verify accepts it, and
                // the exception message includes the collected error text.
                if (process.ExitCode != 0 && (verify == null || !verify(process.ExitCode, processErrors)))
                    throw new GpgClientException($"ExitCode = {process.ExitCode}, {Environment.NewLine}{processErrors}");
            }
        }

        public static GpgClient Create(FtpDownloaderServiceSettings settings, string gpgPath = null, string gpgHome = null)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            // Falls back to a fixed install location when no path is given.
            var path = string.IsNullOrEmpty(gpgPath) ? "C:\\Program Files (x86)\\GnuPG\\bin\\Gpg.exe" : gpgPath;
            // Trailing slashes are trimmed, so "keys/" becomes "keys", and no home gives an empty
            // string.
            var home = (string.IsNullOrEmpty(gpgHome) ? "" : gpgHome).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return new GpgClient(path, home, settings.GpgTimeout, settings.WriteBufferLength);
        }
    }
}
