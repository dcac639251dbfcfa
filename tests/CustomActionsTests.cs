/*
 * Tests drive each custom action the way the installer would: a Session is filled with properties,
 * the action is called, and then its result, the session's properties and the files on disk are
 * checked. A property is given either as a plain NAME=VALUE entry or as CustomActionData, which is
 * a list of NAME,VALUE pairs joined by '|'. Every test works inside its own random APPDIR folder.
 * The backup, however, goes to the shared temp folder, so a merge test first runs
 * BackupCustomerConfig and then passes that session's S_TEMPPATH on to the merge.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace AdvancedCustomAction.Tests
{
    /// <summary>
    /// Backup and merge share one fixed backup file in the temp folder, so every test stays in this
    /// class, whose tests xunit runs one at a time.
    /// </summary>
    public class CustomActionsTests : IDisposable
    {
        private const string ConfigName = "TaxWare.exe.customer.config";
        /// <summary>
        /// xunit builds a new instance for each test, so each test gets a fresh, empty folder.
        /// </summary>
        private readonly string appDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private string ConfigPath
        {
            get { return Path.Combine(appDir, ConfigName); }
        }

        private string KeyPath
        {
            get { return Path.Combine(appDir, "TaxKey.taxk"); }
        }

        public void Dispose()
        {
            // The recursive delete removes the config, the key file and anything the actions wrote
            // in APPDIR, but not a backup left in the temp folder.
            Directory.Delete(appDir, true);
        }

        [Fact]
        public void BackupCustomerConfig_CopiesTheConfigToTheTempFolder()
        {
            WriteConfig(ConfigPath, "SharedSettingsFullPath", @"\\server\share");
            var session = SessionWith("CustomActionData=APPDIR," + appDir);

            Assert.Equal(ActionResult.Success, CustomActions.BackupCustomerConfig(session));

            // S_TEMPPATH is the property that a later merge reads back from CustomActionData.
            Assert.Equal(Path.GetTempPath(), session["S_TEMPPATH"]);
            var backup = Path.Combine(Path.GetTempPath(), ConfigName + ".bak");
            Assert.Equal(File.ReadAllText(ConfigPath), File.ReadAllText(backup));
            // The backup lies outside appDir, where Dispose doesn't reach, so this test removes it
            // itself.
            File.Delete(backup);
        }

        [Fact]
        public void ReadExistingValues_SetsPropertiesFromTheConfigAndThePassedParameters()
        {
            WriteConfig(ConfigPath,
                "AllowCheckForApplicationUpdates", "False",
                "CheckForApplicationUpdatesApplicationSetting", "False",
                "NoWebProxyForUris", "http://taxservices.contoso.example",
                "UseWebProxyDefaultCredentials", "True",
                "CustomerExperienceProgramEnabled", "true");
            var session = SessionWith("APPDIR=" + appDir, "P_CEPE=0");

            Assert.Equal(ActionResult.Success, CustomActions.ReadExistingValues(session));

            Assert.Equal("true", session["DISABLEPROGRAMUPDATE"]);
            Assert.Equal("true", session["S_DISABLEPROGRAMUPDATE"]);
            Assert.Equal("true", session["S_BYPASSPROXY"]);
            Assert.Equal("true", session["S_USEDEFAULTCREDENTIALS"]);
            Assert.Equal("false", session["S_CEPE"]);
        }

        [Fact]
        public void MergeAndUpdateValuesToCustomerConfig_WritesTheNewValuesOverTheBackup()
        {
            WriteConfig(ConfigPath, "CustomerExperienceProgramEnabled", "true");
            var backupSession = SessionWith("CustomActionData=APPDIR," + appDir);
            CustomActions.BackupCustomerConfig(backupSession);
            // With no pairs the config is left empty, so any value the merge writes must come from
            // the backup.
            WriteConfig(ConfigPath);
            var session = SessionWith("CustomActionData=APPDIR," + appDir + "|S_TEMPPATH," + backupSession["S_TEMPPATH"] + @"|S_SHAREDSETTINGSFULLPATH,\\Server\Share");

            Assert.Equal(ActionResult.Success, CustomActions.MergeAndUpdateValuesToCustomerConfig(session));

            var config = ReadConfig();
            Assert.Equal(@"\\server\share", config["SharedSettingsFullPath"]);
            Assert.Equal("true", config["CustomerExperienceProgramEnabled"]);
            // A successful merge must also delete the backup it read.
            Assert.False(File.Exists(Path.Combine(backupSession["S_TEMPPATH"], ConfigName + ".bak")));
        }

        [Fact]
        public void ReadLicenseKey_PrefersThePassedKeyOverTheKeyFile()
        {
            var fileKey = Guid.NewGuid().ToString();
            var passedKey = Guid.NewGuid().ToString();
            File.WriteAllText(KeyPath, fileKey + Environment.NewLine);

            var passed = SessionWith("APPDIR=" + appDir, "P_LICENSEKEY=" + passedKey);
            Assert.Equal(ActionResult.Success, CustomActions.ReadLicenseKey(passed));
            Assert.Equal(passedKey, passed["LICENSEKEY"]);
            Assert.Equal(passedKey, passed["S_LICENSEKEY"]);

            // Without P_LICENSEKEY the action falls back to the key file.
            var fromFile = SessionWith("APPDIR=" + appDir);
            Assert.Equal(ActionResult.Success, CustomActions.ReadLicenseKey(fromFile));
            Assert.Equal(fileKey, fromFile["LICENSEKEY"]);
            Assert.Equal(fileKey, fromFile["S_LICENSEKEY"]);
        }

        [Fact]
        public void WriteLicenseKey_WritesTheKeyFileToAppDir()
        {
            var key = Guid.NewGuid().ToString();
            var session = SessionWith("CustomActionData=APPDIR," + appDir + "|S_LICENSEKEY," + key);

            Assert.Equal(ActionResult.Success, CustomActions.WriteLicenseKey(session));

            // Trim allows the written file to end with a line break.
            Assert.Equal(key, File.ReadAllText(KeyPath).Trim());
        }

        [Fact]
        public void Merge_MapsEachKeyToItsConfigValue()
        {
            // No backup lies in APPDIR, so the original config is read and rewritten.
            WriteConfig(ConfigPath, "CustomerExperienceProgramEnabled", "true");
            var session = SessionWith("CustomActionData=APPDIR," + appDir + "|S_TEMPPATH," + appDir
                + "|S_BYPASSPROXY,true|S_DISABLEPROGRAMUPDATE,true|S_USEDEFAULTCREDENTIALS,false|LICAGREE,Yes|S_CEPE,");

            Assert.Equal(ActionResult.Success, CustomActions.MergeAndUpdateValuesToCustomerConfig(session));

            var config = ReadConfig();
            Assert.Equal("http://taxservices.contoso.example", config["NoWebProxyForUris"]);
            Assert.Equal("false", config["AllowCheckForApplicationUpdates"]);
            Assert.Equal("false", config["CheckForApplicationUpdatesApplicationSetting"]);
            Assert.Equal(string.Empty, config["UseWebProxyDefaultCredentials"]);
            Assert.StartsWith(Environment.UserDomainName + "\\" + Environment.UserName + ", ", config["LicenseAccepted"]);
            // The pattern requires two-digit day and month, a four-digit year and time to four
            // fractional digits, as in 01.02.2024 10:00:00.0000.
            Assert.Matches(@", \d{2}\.\d{2}\.\d{4} \d{2}:\d{2}:\d{2}\.\d{4}$", config["LicenseAccepted"]);
            Assert.Equal("true", config["CustomerExperienceProgramEnabled"]);
            Assert.False(config.ContainsKey("SharedSettingsFullPath"));

            // An existing acceptance stamp must not be overwritten by a second merge.
            const string accepted = @"CONTOSO\admin, 01.02.2024 10:00:00.0000";
            WriteConfig(ConfigPath, "LicenseAccepted", accepted);
            Assert.Equal(ActionResult.Success, CustomActions.MergeAndUpdateValuesToCustomerConfig(session));
            Assert.Equal(accepted, ReadConfig()["LicenseAccepted"]);
        }

        [Fact]
        public void Failure_WhenMergeLacksConfigOrTempPath_OrTheKeyFileCannotBeWritten()
        {
            // No config file exists yet in APPDIR.
            var noConfig = SessionWith("CustomActionData=APPDIR," + appDir + "|S_TEMPPATH," + appDir);
            Assert.Equal(ActionResult.Failure, CustomActions.MergeAndUpdateValuesToCustomerConfig(noConfig));

            WriteConfig(ConfigPath);
            // S_TEMPPATH is left out of the data, so the merge has no folder in which to look for
            // the backup.
            var noTempPath = SessionWith("CustomActionData=APPDIR," + appDir);
            Assert.Equal(ActionResult.Failure, CustomActions.MergeAndUpdateValuesToCustomerConfig(noTempPath));

            // Writing into a folder that doesn't exist must return Failure, not throw.
            var missingFolder = SessionWith("CustomActionData=APPDIR," + Path.Combine(appDir, "missing") + "|S_LICENSEKEY," + Guid.NewGuid());
            Assert.Equal(ActionResult.Failure, CustomActions.WriteLicenseKey(missingFolder));
        }

        /// <summary>
        /// Each case gives a key value the action rejects, or a pair with a third field. In every
        /// case the action still returns Success and writes no file.
        /// </summary>
        [Theory]
        [InlineData("|S_LICENSEKEY,not-a-guid")]
        [InlineData("|S_LICENSEKEY,00000000-0000-0000-0000-000000000000")]
        [InlineData("|S_LICENSEKEY,3f2504e0-4f89-11d3-9a0c-0305e82c3301,extra")]
        public void WriteLicenseKey_SucceedsWithoutAFile_WhenTheKeyIsInvalidOrItsPairIsDropped(string keyPair)
        {
            var session = SessionWith("CustomActionData=APPDIR," + appDir + keyPair);

            Assert.Equal(ActionResult.Success, CustomActions.WriteLicenseKey(session));

            Assert.False(File.Exists(KeyPath));
        }

        private static Session SessionWith(params string[] properties)
        {
            var session = new Session();
            foreach (var property in properties)
            {
                // Splitting at the first '=' gives, for "P_CEPE=0", the name "P_CEPE" and the
                // value "0". A later '=' stays in the value.
                var split = property.IndexOf('=');
                session[property.Substring(0, split)] = property.Substring(split + 1);
            }

            return session;
        }

        private static void WriteConfig(string path, params string[] keysAndValues)
        {
            var settings = new XElement("Settings");
            // Arguments alternate key and value. Called with none, the helper writes an empty
            // Settings element.
            for (var i = 0; i < keysAndValues.Length; i += 2)
            {
                settings.Add(new XElement("CustomerSetting", new XElement("Key", keysAndValues[i]), new XElement("Value", keysAndValues[i + 1])));
            }

            new XElement("CustomerSettings", settings).Save(path);
        }

        private IDictionary<string, string> ReadConfig()
        {
            // A missing Value element reads as null, and duplicate keys make ToDictionary throw,
            // so each key must appear once.
            return XDocument.Load(ConfigPath).Descendants("CustomerSetting")
                .ToDictionary(s => (string)s.Element("Key"), s => (string)s.Element("Value"));
        }
    }
}
