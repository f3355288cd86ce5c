/*
 * Converts an Office document to PDF by running the OfficeToPDF command-line tool as a hidden
 * child process, with the input and output paths as its two arguments. Convert quotes both paths,
 * creates the output folder, starts the tool and waits up to the configured timeout. On timeout it
 * kills the tool and throws; it also throws on any non-zero exit code. The tool's path comes from
 * OfficeToPDFConverterOptions and is resolved and cached on first use, relative to the executing
 * assembly's folder when not rooted.
 */
using System;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace eSign.Core.Conversion
{
    /// <summary>
    /// Windows-only document conversion support using locally-installed Microsoft Office
    /// Instead of using Office's interop API, this class uses a lightweight command-line wrapper (OfficeToPDF).
    /// </summary>
    public class OfficeToPDFConverter : IConverter
    {
        private const string TAG = "MsOfficeConverter";

        /// <summary>
        /// Never null; omitted options become defaults.
        /// </summary>
        private readonly OfficeToPDFConverterOptions _options;
        private string _convPath;
        public OfficeToPDFConverter(OfficeToPDFConverterOptions options = null)
        {
            _options = options ?? new OfficeToPDFConverterOptions();
        }

        public void Convert(string path, string outPath)
        {
            using (Process process = new Process())
            {
                // No per-type switch is passed, only the two quoted paths. Example: a.docx and
                // out\a.pdf give "a.docx" "out\a.pdf".
                string convArgs = QuoteArg(path) + " " + QuoteArg(outPath);

                // Errors creating the folder are ignored here, including an empty or null
                // directory name.
                string outdir = Path.GetDirectoryName(outPath);
                try
                {
                    Directory.CreateDirectory(outdir);

                }
                catch { }

                Log.Logger.Debug("Starting process: " + "OfficeToPDF.exe" + " " + convArgs);
                ProcessStartInfo si = new ProcessStartInfo()
                {
                    FileName = GetConverterPath(),
                    Arguments = convArgs,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                process.StartInfo = si;

                process.Start();
                // The timeout is in milliseconds; default options allow only 3000 ms here, against
                // 30000 ms for docto.
                process.WaitForExit(_options.Timeout);

                // Every non-zero exit code is reported the same way, with the code in the message.
                if (process.HasExited)
                {
                    if (process.ExitCode != 0)
                    {
                        Log.Logger.Debug($"{TAG}: OfficeToPDF return code {process.ExitCode}");
                        throw new Exception("Convertion failed, Converter return code " + process.ExitCode.ToString());
                    }
                }
                else
                {
                    // Killed before throwing so a stuck converter does not outlive the call.
                    process.Kill();
                    Log.Logger.Debug($"{TAG}: OfficeToPDF execution timeout");
                    throw new TimeoutException("OfficeToPDF execution timeout");
                }
            }
            GC.Collect();
        }

        /// <summary>
        /// Strips embedded double quotes and wraps the value in quotes; null becomes "".
        /// </summary>
        private static string QuoteArg(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        private string GetConverterPath()
        {
            if (_convPath == null)
            {
                // An empty or whitespace ProcessPath means OfficeToPDF.exe next to the executing
                // assembly; any relative path is resolved against that folder.
                _convPath = string.IsNullOrWhiteSpace(_options.ProcessPath) ? "OfficeToPDF.exe" : _options.ProcessPath;
                if (!Path.IsPathRooted(_convPath))
                {
                    string lib = Assembly.GetExecutingAssembly().Location;
                    _convPath = Path.Combine(Path.GetDirectoryName(lib), _convPath);
                }
            }
            return _convPath;
        }

        /// <summary>
        /// Returns true in every case without probing for the tool or Office.
        /// </summary>
        public static bool Available()
        {
            return true;
        }

        public bool IsAvailable()
        {
            return Available();
        }
    }

    public class OfficeToPDFConverterOptions
    {
        private string _process;
        private int _timeout;

        /// <summary>
        /// Path to OfficeToPDF.exe
        /// </summary>
        public string ProcessPath
        {
            get => (_process ?? string.Empty);
            set => _process = value;
        }

        public int Timeout
        {
            // Zero or a negative value means the 3000 ms default.
            get => _timeout <= 0 ? 3000 : _timeout;
            set => _timeout = value;
        }
    }
}
