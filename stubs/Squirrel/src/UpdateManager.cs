// Stand-in for Squirrel.Windows (UpdateManager): a small working replacement of only the members eSign uses; not the library's code.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Squirrel
{
    /// <summary>
    /// Updates an install laid out as root\app-&lt;version&gt;\ from a feed (URL or local folder)
    /// holding a RELEASES file and full .nupkg packages.
    /// </summary>
    public class UpdateManager : IDisposable
    {
        private readonly string _urlOrPath;
        private readonly string _applicationName;
        private readonly string _rootDirectory;
        private readonly IFileDownloader _urlDownloader;

        public UpdateManager(string urlOrPath, string applicationName = null, string rootDirectory = null, IFileDownloader urlDownloader = null)
        {
            if (string.IsNullOrEmpty(urlOrPath)) throw new ArgumentException("urlOrPath");

            _urlOrPath = urlOrPath;
            _applicationName = applicationName ?? Path.GetFileNameWithoutExtension(ThisExe());
            // With no root given, the root is the parent of the running exe's folder;
            // Squirrel.Windows instead uses the application's folder under the local application
            // data directory.
            _rootDirectory = rootDirectory ?? DefaultRootDirectory();
            _urlDownloader = urlDownloader ?? new FileDownloader();
        }

        /// <summary>
        /// In this stub ignoreDeltaUpdates is ignored and at most one release, the newest full
        /// package, is returned; Squirrel.Windows can instead return the chain of delta packages
        /// newer than the installed version.
        /// </summary>
        public async Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false, Action<int> progress = null)
        {
            progress?.Invoke(0);

            string text;
            if (IsRemote)
                text = Encoding.UTF8.GetString(await _urlDownloader.DownloadUrl(FeedUrl("RELEASES")));
            else
                text = File.ReadAllText(Path.Combine(_urlOrPath, "RELEASES"));

            // Only full packages can be applied, so delta entries are always left out.
            var newest = text.Split('\n')
                .Select(ReleaseEntry.Parse)
                .Where(x => x != null && !x.IsDelta)
                .OrderByDescending(x => x.Version)
                .FirstOrDefault();

            var info = new UpdateInfo();
            if (newest != null && Normalize(newest.Version) > Normalize(CurrentVersion()))
                info.ReleasesToApply.Add(newest);

            progress?.Invoke(100);
            return info;
        }

        /// <summary>
        /// Fetches each package into root\packages and throws when its size or SHA1 differs from
        /// the RELEASES entry.
        /// </summary>
        public async Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload, Action<int> progress = null)
        {
            var releases = releasesToDownload.ToList();
            var packagesDir = Path.Combine(_rootDirectory, "packages");
            Directory.CreateDirectory(packagesDir);

            for (int i = 0; i < releases.Count; i++)
            {
                var release = releases[i];
                var target = Path.Combine(packagesDir, release.Filename);
                int done = i;

                if (IsRemote)
                    await _urlDownloader.DownloadFile(FeedUrl(release.Filename), target,
                        p => progress?.Invoke((done * 100 + p) / releases.Count));
                else
                    File.Copy(Path.Combine(_urlOrPath, release.Filename), target, true);

                string error = null;
                if (new FileInfo(target).Length != release.Filesize)
                    error = "size";
                else if (!string.Equals(FileSha1(target), release.SHA1, StringComparison.OrdinalIgnoreCase))
                    error = "SHA1";

                if (error != null)
                {
                    File.Delete(target);
                    throw new InvalidDataException($"Downloaded package {release.Filename} has the wrong {error}");
                }

                progress?.Invoke((i + 1) * 100 / releases.Count);
            }
        }

        /// <summary>
        /// Unpacks the lib\&lt;framework&gt;\ files of the newest downloaded package into
        /// root\app-&lt;version&gt;\, runs the new copy's --squirrel-updated hook and returns that
        /// folder; null when there is nothing to apply.
        /// </summary>
        public Task<string> ApplyReleases(UpdateInfo updateInfo, Action<int> progress = null)
        {
            return Task.Run(() =>
            {
                var release = updateInfo.ReleasesToApply.OrderByDescending(x => x.Version).FirstOrDefault();
                if (release == null) return null;

                var package = Path.Combine(_rootDirectory, "packages", release.Filename);
                var appDir = Path.Combine(_rootDirectory, "app-" + release.Version);

                using (var zip = ZipFile.OpenRead(package))
                {
                    // Files are taken from the first lib\<framework>\ folder in the package.
                    var files = zip.Entries
                        .Select(e => new { Entry = e, Parts = e.FullName.Replace('\\', '/').Split('/') })
                        .Where(x => x.Parts.Length > 2 && x.Parts[0].Equals("lib", StringComparison.OrdinalIgnoreCase) && x.Entry.Name.Length > 0)
                        .ToList();
                    if (files.Count == 0) throw new InvalidDataException($"Package {release.Filename} has no lib files");

                    var framework = files[0].Parts[1];
                    files = files.Where(x => x.Parts[1] == framework).ToList();

                    for (int i = 0; i < files.Count; i++)
                    {
                        var dest = Path.Combine(appDir, Path.Combine(files[i].Parts.Skip(2).ToArray()));
                        Directory.CreateDirectory(Path.GetDirectoryName(dest));
                        files[i].Entry.ExtractToFile(dest, true);

                        progress?.Invoke((i + 1) * 100 / files.Count);
                    }
                }

                // Only the exe named like the running one gets the hook, and no older app- folders
                // are removed; Squirrel.Windows runs the hook for every Squirrel-aware exe in the
                // new folder and cleans up old versions.
                RunUpdatedHook(Path.Combine(appDir, Path.GetFileName(ThisExe())), release.Version);
                return appDir;
            });
        }

        /// <summary>
        /// This stub writes one .url file on the Desktop on Windows, or one .desktop file on Unix;
        /// Squirrel.Windows creates .lnk shortcuts on the Desktop and in the Start Menu.
        /// </summary>
        public void CreateShortcutForThisExe()
        {
            var exe = ThisExe();
            var file = ShortcutPath();
            Directory.CreateDirectory(Path.GetDirectoryName(file));

            if (IsUnix)
            {
                var exec = (IsMono ? "mono " : "") + "\"" + exe + "\"";
                File.WriteAllText(file, "[Desktop Entry]\nType=Application\nName=" + _applicationName + "\nExec=" + exec + "\nTerminal=false\n");
            }
            else
            {
                File.WriteAllText(file, "[InternetShortcut]\r\nURL=" + new Uri(exe).AbsoluteUri + "\r\nIconFile=" + exe + "\r\nIconIndex=0\r\n");
            }
        }

        public void RemoveShortcutForThisExe()
        {
            var file = ShortcutPath();
            if (File.Exists(file)) File.Delete(file);
        }

        /// <summary>
        /// Empty in this stub, which takes no update lock; Squirrel.Windows releases its update
        /// lock here.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Starts the newest installed copy of the exe once this process has exited, then exits this
        /// process.
        /// </summary>
        public static void RestartApp(string exeToStart = null, string arguments = null)
        {
            RestartAppWhenExited(exeToStart, arguments).Wait();
            Environment.Exit(0);
        }

        /// <summary>
        /// Launches a small shell process that waits for this process to exit and then starts
        /// root\app-&lt;newest&gt;\&lt;exe&gt; with the arguments; returns that waiting process.
        /// </summary>
        public static Task<Process> RestartAppWhenExited(string exeToStart = null, string arguments = null)
        {
            var exe = NewestExe(exeToStart);
            var pid = Process.GetCurrentProcess().Id;
            var hasArgs = !string.IsNullOrEmpty(arguments);

            // Squirrel.Windows restarts the app through its Update.exe; this stub instead waits on
            // the process id with /bin/sh or PowerShell.
            ProcessStartInfo psi;
            if (IsUnix)
            {
                var command = (IsMono ? "mono " : "") + "'" + exe.Replace("'", "'\\''") + "'" + (hasArgs ? " " + arguments : "");
                psi = new ProcessStartInfo("/bin/sh", "-c \"while kill -0 " + pid + " 2>/dev/null; do sleep 1; done; exec " + command.Replace("\"", "\\\"") + "\"");
            }
            else
            {
                var fileName = IsMono ? "mono" : exe;
                var args = IsMono ? "\"" + exe + "\"" + (hasArgs ? " " + arguments : "") : arguments;
                var script = "Wait-Process -Id " + pid + " -ErrorAction SilentlyContinue; Start-Process -FilePath '" + fileName.Replace("'", "''") + "'"
                    + (string.IsNullOrEmpty(args) ? "" : " -ArgumentList '" + args.Replace("'", "''") + "'");
                psi = new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -WindowStyle Hidden -Command \"" + script.Replace("\"", "\\\"") + "\"");
            }
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;

            return Task.FromResult(Process.Start(psi));
        }

        /// <summary>
        /// Runs the new copy's exe with --squirrel-updated &lt;version&gt; and waits for it to end; a
        /// hook that fails is written to the error output and does not stop the update.
        /// </summary>
        private static void RunUpdatedHook(string exe, Version version)
        {
            var args = "--squirrel-updated " + version;
            try
            {
                var psi = IsMono ? new ProcessStartInfo("mono", "\"" + exe + "\" " + args) : new ProcessStartInfo(exe, args);
                psi.UseShellExecute = false;
                using (var process = Process.Start(psi))
                {
                    // This stub waits with no time limit, whereas Squirrel.Windows stops waiting
                    // on a hook after a fixed timeout.
                    process.WaitForExit();
                    if (process.ExitCode != 0) Console.Error.WriteLine("Squirrel: " + exe + " " + args + " exited with " + process.ExitCode);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Squirrel: " + exe + " " + args + " failed: " + ex.Message);
            }
        }

        private bool IsRemote
        {
            get { return Uri.TryCreate(_urlOrPath, UriKind.Absolute, out var uri) && !uri.IsFile; }
        }

        private string FeedUrl(string fileName)
        {
            return _urlOrPath.TrimEnd('/') + "/" + fileName;
        }

        private string ShortcutPath()
        {
            if (IsUnix)
            {
                var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Path.Combine(home, ".local", "share", "applications", _applicationName + ".desktop");
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), _applicationName + ".url");
        }

        private static bool IsUnix
        {
            get { return Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX; }
        }

        private static bool IsMono
        {
            get { return Type.GetType("Mono.Runtime") != null; }
        }

        private static Assembly EntryAssembly()
        {
            return Assembly.GetEntryAssembly() ?? typeof(UpdateManager).Assembly;
        }

        private static string ThisExe()
        {
            return EntryAssembly().Location;
        }

        private static string DefaultRootDirectory()
        {
            return Path.GetDirectoryName(Path.GetDirectoryName(ThisExe()));
        }

        /// <summary>
        /// The version in the running exe's app-&lt;version&gt; folder name, else the entry
        /// assembly's version.
        /// </summary>
        private static Version CurrentVersion()
        {
            var dirName = Path.GetFileName(Path.GetDirectoryName(ThisExe()));
            if (dirName.StartsWith("app-", StringComparison.OrdinalIgnoreCase) && Version.TryParse(dirName.Substring(4), out var version))
                return version;
            return EntryAssembly().GetName().Version;
        }

        /// <summary>
        /// The exe (by the given name, else this exe's name) in the newest app-&lt;version&gt;
        /// folder beside this exe's folder; this exe's folder when no such copy exists.
        /// </summary>
        private static string NewestExe(string exeToStart)
        {
            var thisExe = ThisExe();
            var exeName = exeToStart ?? Path.GetFileName(thisExe);
            if (Path.IsPathRooted(exeName)) return exeName;

            var newest = Directory.GetDirectories(DefaultRootDirectory(), "app-*")
                .Select(d => new { Dir = d, Ok = Version.TryParse(Path.GetFileName(d).Substring(4), out var v), Version = v })
                .Where(x => x.Ok && File.Exists(Path.Combine(x.Dir, exeName)))
                .OrderByDescending(x => Normalize(x.Version))
                .FirstOrDefault();

            return Path.Combine(newest != null ? newest.Dir : Path.GetDirectoryName(thisExe), exeName);
        }

        private static Version Normalize(Version v)
        {
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }

        private static string FileSha1(string path)
        {
            using (var sha1 = SHA1.Create())
            using (var stream = File.OpenRead(path))
            {
                return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "");
            }
        }
    }
}
