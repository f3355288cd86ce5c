using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using eSign.Core;
using eSign.Core.Helpers;
using Xunit;

namespace eSign.Tests
{
    /// <summary>
    /// Runs eSign.exe under mono as an installed 1.0.0 (root/app-1.0.0) against a local feed named
    /// in settings.ini, the way Squirrel's events and `eSign.exe update --now` reach the updater;
    /// the exe exits the process, so it runs as a child with its own HOME and no display.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        readonly string _root = Path.Combine(TestEnvironment.Root, "install-" + Guid.NewGuid().ToString("N"));
        string AppDir => Path.Combine(_root, "app-1.0.0");
        string Feed => Path.Combine(_root, "feed");
        string Shortcut => Path.Combine(_root, ".local", "share", "applications", "eSign.desktop");

        public UpdateTests()
        {
            Directory.CreateDirectory(AppDir);
            Directory.CreateDirectory(Feed);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                var ext = Path.GetExtension(file);
                if (ext == ".dll" || ext == ".exe" || ext == ".config") File.Copy(file, Path.Combine(AppDir, Path.GetFileName(file)));
            }

            Settings.AutoUpdateEnabled = true;
            Settings.UpdateUrl = Feed;
            Settings.Config.Save(Helper.GetSettingsPath());
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Puts eSign-&lt;version&gt;-full.nupkg (this build under lib/net48/) in the feed and lists it
        /// in RELEASES with its SHA1.
        /// </summary>
        void Publish(string version)
        {
            var name = "eSign-" + version + "-full.nupkg";
            var package = Path.Combine(Feed, name);
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                foreach (var file in Directory.GetFiles(AppDir))
                    zip.CreateEntryFromFile(file, "lib/net48/" + Path.GetFileName(file));
            }
            string sha1;
            using (var sha = SHA1.Create())
            {
                sha1 = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(package))).Replace("-", "");
            }
            File.WriteAllText(Path.Combine(Feed, "RELEASES"), sha1 + " " + name + " " + new FileInfo(package).Length + "\n");
        }

        int Run(string args, string dataDir = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDir, "eSign.exe") + "\" " + args) { UseShellExecute = false, RedirectStandardInput = true };
            psi.EnvironmentVariables["HOME"] = _root;
            psi.EnvironmentVariables.Remove("DISPLAY");
            if (dataDir != null) psi.EnvironmentVariables["XDG_DATA_HOME"] = dataDir;
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Close();
                if (!p.WaitForExit(60000)) p.Kill();
                return p.ExitCode;
            }
        }

        /// <summary>
        /// The newer copy is unpacked and its --squirrel-updated hook points the shortcut at it;
        /// the restart into stdio ends at once, its input being closed.
        /// </summary>
        [Fact]
        public void UpdateNowInstallsNewerReleaseAndRunsItsHook()
        {
            Publish("1.1.0");

            Assert.Equal(0, Run("update --now stdio"));

            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDir, "eSign.exe")), File.ReadAllBytes(Path.Combine(_root, "app-1.1.0", "eSign.exe")));
            Assert.Contains(Path.Combine(_root, "app-1.1.0", "eSign.exe"), File.ReadAllText(Shortcut));
        }

        /// <summary>
        /// Without a display the welcome cannot open, so the run ends there; the shortcut and the
        /// seeded settings.ini come before it.
        /// </summary>
        [Fact]
        public void FirstRunSeedsSettingsBeforeWelcome()
        {
            var dataDir = Path.Combine(_root, "data");

            Run("--squirrel-firstrun", dataDir);

            Assert.True(File.Exists(Path.Combine(dataDir, "DaldaZa", "eSign", "v2", "settings.ini")));
            Assert.True(File.Exists(Shortcut));
        }
    }

    public class RegHelperTests
    {
        /// <summary>
        /// The updater keeps its last check time as a long (milliseconds since 1970).
        /// </summary>
        [Fact]
        public void LongReadsBackAsStored()
        {
            RegHelper.SetValue("LastUpdateCheck", 1700000000123L);

            Assert.Equal(1700000000123L, RegHelper.GetValue("LastUpdateCheck", 0L));
        }
    }
}
