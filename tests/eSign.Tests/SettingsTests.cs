/*
 * Checks that settings survive a save and reload, that the INI reader separates root keys,
 * bracketed groups and trailing # comments, and that saving a shorter INI replaces the whole file.
 */
using System.IO;
using eSign.Core;
using eSign.Core.Certificates;
using eSign.Core.INI;
using Xunit;

namespace eSign.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsReadBackAfterReload()
        {
            Settings.AutoUpdateEnabled = false;
            Settings.WsIntegrationEnabled = false;
            Settings.TSAServer = "http://127.0.0.1:8318/";
            Settings.CertificateVerificationType = VerificationType.CRL;
            Settings.ShowValidCert = true;
            Settings.Save();

            Assert.True(File.Exists(Helper.GetSettingsPath()));
            // These in-memory changes must be overwritten by Reload, so the asserts below only
            // pass if Reload takes its values from the saved file.
            Settings.TSAServer = "changed in memory";
            Settings.ShowValidCert = false;
            Settings.Reload();

            Assert.Equal("http://127.0.0.1:8318/", Settings.TSAServer);
            Assert.Equal(VerificationType.CRL, Settings.CertificateVerificationType);
            Assert.True(Settings.ShowValidCert);
            Assert.False(Settings.AutoUpdateEnabled);
        }

        [Fact]
        public void IniReadsGroupsKeysAndComments()
        {
            var path = Path.Combine(TestEnvironment.Root, "groups.ini");
            File.WriteAllText(path, "root-key: root value # note\n[first]\nname: one\n[second]\nname: two\n");
            var ini = INIConfig.Load(path);

            Assert.Equal("root value", ini["root-key"]);
            // The comment text is everything after the '#', so it keeps the leading space.
            Assert.Equal(" note", ini.GetValue("root-key").Comment);
            Assert.Equal("one", ini["name", "first"]);
            Assert.Equal("two", ini["name", "second"]);
            // A group that is absent from the file yields null rather than an exception.
            Assert.Null(ini["name", "third"]);
        }

        [Fact]
        public void ShorterRewriteLeavesNoOldBytes()
        {
            var path = Path.Combine(TestEnvironment.Root, "rewrite.ini");
            var ini = new INIConfig();
            ini.SetValue("key", new string('x', 200));
            ini.Save(path);
            ini.SetValue("key", "short");
            ini.Save(path);

            // The first save writes about 204 bytes and the second about 9, so any leftover tail
            // of the x run would show after key:short; keys and values are joined by a bare colon.
            Assert.Equal("key:short", File.ReadAllText(path).Trim());
            Assert.Equal("short", INIConfig.Load(path)["key"]);
        }
    }
}
