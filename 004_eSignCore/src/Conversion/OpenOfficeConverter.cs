/*
 * Converts a document to PDF by running the unoconv Python script with the Python interpreter from
 * a LibreOffice or OpenOffice.org install. The install folder is found in the Windows registry,
 * and LibreOffice is tried before OpenOffice.org. In each case the current-user hive is checked
 * before the local-machine hive, both through the 64-bit registry view. Convert waits up to the
 * configured timeout and throws if the process exits with a nonzero code or is still running
 * afterwards. The script path is resolved once and cached per instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace eSign.Core.Conversion
{
    public class OpenOfficeConverter : IConverter
    {
        private const string TAG = "OpenOfficeConverter:";

        /// <summary>
        /// Highest OpenOffice.org major version FindOpenOffice3 looks for; it counts down from here
        /// to 3.
        /// </summary>
        private const int MAX_OO_SUPPORT = 5;

        private readonly OpenOfficeConverterOptions _options;
        /// <summary>
        /// Cache for GetUnoPath; set on the first call.
        /// </summary>
        private string _unoPath;

        public OpenOfficeConverter(OpenOfficeConverterOptions options = null)
        {
            _options = options ?? new OpenOfficeConverterOptions();
        }

        public void Convert(string path, string outPath)
        {
            var officePath = FindOffice();
            if (officePath == null)
            {
                throw new PlatformNotSupportedException("LibreOffice or OpenOffice.org is not installed.");
            }

            using (var proc = new Process())
            {
                // Python path
                var pythonPath = Path.Combine(officePath, GetPythonBinName());
                // Quotes the script, output and input paths so that paths with spaces reach the
                // script as single arguments.
                var unoArgs = $"\"{GetUnoPath()}\" -f pdf -o \"{outPath}\" \"{path}\"";
                
                Log.Logger.Debug($"Starting process: unoconv {unoArgs}");

                var startInfo = new ProcessStartInfo
                {
                    FileName = pythonPath,
                    Arguments = unoArgs,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                };

                proc.StartInfo = startInfo;
                proc.Start();
                // Timeout is in milliseconds and defaults to 3000 through the options class.
                // WaitForExit returns after that time even if the process is still running, so
                // HasExited decides the outcome below.
                proc.WaitForExit(_options.Timeout);

                if(proc.HasExited)
                {
                    if (proc.ExitCode != 0)
                    {
                        Log.Logger.Error($"{TAG}: unoconv return code {proc.ExitCode}");
                        throw new Exception("Convertion failed");
                    }
                }
                else
                {
                    // The process is killed before throwing so that a hung unoconv does not
                    // outlive the call.
                    proc.Kill();
                    Log.Logger.Error($"{TAG}: unoconv execution timeout");
                    throw new TimeoutException("unoconv execution timeout");
                }
            }

            GC.Collect();
        }

        /// <summary>
        /// An empty option falls back to "unoconv.py". A relative path is resolved against the
        /// directory of the executing assembly, not the working directory.
        /// </summary>
        private string GetUnoPath()
        {
            if (_unoPath == null)
            {
                _unoPath = string.IsNullOrWhiteSpace(_options.UnoconvPath)
                    ? "unoconv.py" : _options.UnoconvPath;

                if (!Path.IsPathRooted(_unoPath))
                {
                    var myPath = Assembly.GetExecutingAssembly().Location;
                    _unoPath = Path.Combine(Path.GetDirectoryName(myPath), _unoPath);
                }
            }

            return _unoPath;
        }

        public bool IsAvailable()
        {
            return FindOffice() != null;
        }

        /// <summary>
        /// Static counterpart of IsAvailable, usable without creating a converter.
        /// </summary>
        public static bool Available()
        {
            return FindOffice() != null;
        }

        /// <summary>
        /// Gives the interpreter file name expected inside the office install folder for the
        /// current platform.
        /// </summary>
        private static string GetPythonBinName()
        {
            var platform = Environment.OSVersion.Platform;
            switch (platform)
            {
                case PlatformID.Win32NT:
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.WinCE:
                    return "python.exe";
                case PlatformID.MacOSX:
                    return "python";
                default:
                    return "python.bin";
            }
        }

        private static string FindOffice()
        {
            return FindLibreOffice() ?? FindOpenOffice();
        }

        private static string FindLibreOffice()
        {
            if (IsWindows())
            {
                var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                // main
                return FindLibreOffice(hkcu)
                    ?? FindLibreOffice(hklm);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the default value of the UNO InstallPath key. When the native key is absent, it
        /// falls back to the Wow6432Node copy written by 32-bit installs.
        /// </summary>
        private static string FindLibreOffice(RegistryKey root)
        {
            var subkey = root.OpenSubKey(@"SOFTWARE\LibreOffice\UNO\InstallPath");
            if (subkey == null)
            {
                subkey = root.OpenSubKey(@"SOFTWARE\Wow6432Node\LibreOffice\UNO\InstallPath");
            }
            if (subkey == null)
            {
                return null;
            }
            var libreOfficePath = (string)subkey.GetValue(null);
            subkey.Dispose();

            return libreOfficePath;
        }

        /// <summary>
        /// Search order: OpenOffice.org 3 and later in the current-user hive, then the
        /// local-machine hive, then the older 2.x layout in the same two hives. The first non-null
        /// path wins.
        /// </summary>
        private static string FindOpenOffice()
        {
            if (IsWindows())
            {
                var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

                // main
                return FindOpenOffice3(hkcu)
                    ?? FindOpenOffice3(hklm)
                    ?? FindOpenOffice2(hkcu)
                    ?? FindOpenOffice2(hklm);
            }
            return string.Empty;
        }

        private static string FindOpenOffice2(RegistryKey root)
        {
            var subkey = root.OpenSubKey(@"SOFTWARE\OpenOffice.org\UNO\InstallPath");
            if (subkey == null)
            {
                subkey = root.OpenSubKey(@"SOFTWARE\Wow6432Node\OpenOffice.org\UNO\InstallPath");
            }
            if (subkey == null)
            {
                return null;
            }
            var openOfficePath = (string)subkey.GetValue(null);
            subkey.Dispose();

            return openOfficePath;
        }

        private static string FindOpenOffice3(RegistryKey root)
        {
            RegistryKey subkey = null;

            // Tries 5, then 4, then 3, and stops at the first version key found in either the
            // native or the Wow6432Node location. The newest registered version therefore wins.
            for (int i = MAX_OO_SUPPORT; i >= 3; i--)
            {
                subkey = root.OpenSubKey(@"SOFTWARE\OpenOffice.org\Layers\OpenOffice.org\" + i);
                if (subkey == null)
                {
                    subkey = root.OpenSubKey(
                        @"SOFTWARE\Wow6432Node\OpenOffice.org\Layers\OpenOffice.org\" + i);
                }

                if (subkey != null)
                {
                    break;
                }
            }

            if (subkey == null)
            {
                return null;
            }
            // This layout stores the install folder in a named value, not in the key's default
            // value as in the 2.x and LibreOffice keys.
            var oOfficePath = (string)subkey.GetValue("OFFICEINSTALLLOCATION");
            subkey.Dispose();

            return oOfficePath;
        }

        private static bool IsWindows()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.WinCE:
                    return true;
                default:
                    return false;
            }
        }
    }
}
