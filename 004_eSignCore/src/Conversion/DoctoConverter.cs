/*
 * Converts Word, PowerPoint and Excel files to PDF by running the docto command-line tool as a
 * hidden child process and waiting up to a timeout for it to finish. Convert picks the application
 * switch and the PDF format name from the input file's extension and builds a quoted argument
 * line. It then makes sure the output folder exists, starts the tool, and maps docto's exit code
 * to an exception. The executable path comes from DoctoConverterOptions and is resolved once per
 * instance; a path that is not rooted is taken relative to the assembly's folder.
 */
using System;
using System.Reflection;
using System.IO;

namespace eSign.Core.Conversion
{
    /// <summary>
    /// Windows-only document conversion support using locally-installed Microsoft Office
    /// Instead of using Office's interop API, this class uses a lightweight command-line wrapper.
    /// </summary>
    public class DoctoConverter : IConverter
    {
        private const string TAG = "DoctoConverter";

        /// <summary>
        /// Never null after construction; a null argument is replaced by default options.
        /// </summary>
        private readonly DoctoConverterOptions _options;
        /// <summary>
        /// Cached executable path, filled on the first GetConverterPath call and kept for the life
        /// of the instance, so later changes to ProcessPath are not seen.
        /// </summary>
        private string _convPath;
        public DoctoConverter(DoctoConverterOptions options = null)
        {
            _options = options ?? new DoctoConverterOptions();
        }

        public void Convert(string path, string outPath)
        {
            // Extension matching ignores case. Anything that is not a PowerPoint or Excel
            // extension, including an empty extension, goes to Word. Example: "Report.XLSX" gives
            // the -XL switch and xlPDF.
            string ext = Path.GetExtension(path).ToLower();
            string param;
            string format;
            switch (ext)
            {
                case ".ppt":
                case ".pptx":
                    param = "-PP ";
                    format = "ppSaveAsPDF";
                    break;
                case ".xls":
                case ".xlsx":
                    param = "-XL ";
                    format = "xlPDF";
                    break;
                default:
                    param = "";
                    format = "wdFormatPDF";
                    break;
            }
            using (System.Diagnostics.Process process = new System.Diagnostics.Process())
            {
                // -f path; -T -PP ppSaveAsPDF; -T -XL xlPDF; -T wdFormatPDF
                string convArgs = param + "-f " + QuoteArg(path) + " -O " + QuoteArg(outPath) + " -T " + format;

                // Folder creation errors are swallowed, including an empty or null directory name.
                // A missing folder then shows up later as a docto failure rather than here.
                string outdir = Path.GetDirectoryName(outPath);
                try
                {
                    Directory.CreateDirectory(outdir);

                }
                catch { }

                // The log shows the bare tool name; the process actually started is the resolved
                // path from GetConverterPath.
                Log.Logger.Debug("Starting process: " + "docto.exe" + " " + convArgs);
                System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = GetConverterPath(),
                    Arguments = convArgs,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                };
                process.StartInfo = si;

                process.Start();
                // The timeout is in milliseconds, so with default options this waits up to 30000
                // ms. Output streams are not redirected, so nothing has to be drained while
                // waiting.
                process.WaitForExit(_options.Timeout);

                if (process.HasExited)
                {
                    // Exit code 0 is the only success. Codes 200 and 220 get specific messages,
                    // and every other non-zero code gets a generic exception carrying the code.
                    if (process.ExitCode != 0)
                    {
                        Log.Logger.Debug($"{TAG}: docto return code {process.ExitCode}");
                        switch (process.ExitCode)
                        {
                            case 200:
                                throw new PlatformNotSupportedException("The installed version off MsOffice not support converting to " + format + " format or file format is not valid (200).");
                            case 220:
                                throw new Exception("MsOffice error. Try to check your installed MsOffice license (220).");
                            default:
                                throw new Exception("Convertion failed, Converter return code " + process.ExitCode.ToString());
                        }
                    }
                }
                else
                {
                    // A process still running after the wait is killed before TimeoutException is
                    // thrown, so the converter does not keep running behind the caller.
                    process.Kill();
                    Log.Logger.Debug($"{TAG}: docto execution timeout");
                    throw new TimeoutException("docto execution timeout");
                }
            }
            GC.Collect();
        }

        /// <summary>
        /// Wraps the value in double quotes after removing any quotes inside it, so a path cannot
        /// split the argument line; null becomes an empty quoted argument. Example: my "a".docx
        /// becomes "my a.docx".
        /// </summary>
        private static string QuoteArg(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        /// An empty or whitespace ProcessPath falls back to docto.exe. A relative result is joined
        /// to the executing assembly's directory, e.g. tools\docto.exe becomes that folder's
        /// tools\docto.exe.
        /// </summary>
        private string GetConverterPath()
        {
            if (_convPath == null)
            {
                _convPath = string.IsNullOrWhiteSpace(_options.ProcessPath) ? "docto.exe" : _options.ProcessPath;
                if (!Path.IsPathRooted(_convPath))
                {
                    string lib = Assembly.GetExecutingAssembly().Location;
                    _convPath = Path.Combine(Path.GetDirectoryName(lib), _convPath);
                }
            }
            return _convPath;
        }

        /// <summary>
        /// Reports true in every case; neither the tool nor an Office installation is checked.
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

    /// <summary>
    /// Settings for DoctoConverter; unset values are normalised by the getters instead of being
    /// validated when set.
    /// </summary>
    public class DoctoConverterOptions
    {
        private string _process;
        private int _timeout;

        /// <summary>
        /// Path to docto.exe
        /// </summary>
        public string ProcessPath
        {
            // Reads as an empty string instead of null, which GetConverterPath treats as "use
            // docto.exe".
            get => (_process ?? string.Empty);
            set => _process = value;
        }

        public int Timeout
        {
            // Zero or a negative value means the 30000 ms default.
            get => _timeout <= 0 ? 30000 : _timeout;
            set => _timeout = value;
        }
    }
}
