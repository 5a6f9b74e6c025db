/*
 * Runs maintenance cycles on an engine the constructor has already installed through
 * TestAgent.InstallEngine. It then checks what later cycles do to the licence file, the
 * Settings.xml the profile is written to, the component status file sent to the server, the freeze
 * flag and the branding file. Most tests edit a profile, push it, run one cycle and read the error
 * recorded for an action. Several tests delete or rewrite a file and check that a second cycle
 * leaves it alone, which shows an applied value is not applied again.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using dradaria.agent.framework;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.IntegratedBackupMaintenance;
using Xunit;
using Action = dradaria.agent.IntegratedBackupMaintenance.IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction;

namespace IntegratedBackupMaintenance.Tests
{
    /// <summary>
    /// Maintenance cycles on an installed engine: branding, licence, profile, freeze, component status.
    /// </summary>
    public class InstalledEngineTests
    {
        /// <summary>
        /// The applied profile ends up in this file, so comparing its text or write time across a
        /// cycle shows whether a profile was submitted.
        /// </summary>
        private static readonly string Settings = Path.Combine(TestAgent.EngineFolder, "Settings.xml");
        /// <summary>
        /// The component status the module sends to the server. If it is deleted and stays absent
        /// after a cycle, nothing new was sent.
        /// </summary>
        private static readonly string ComponentStatus = Path.Combine(TestAgent.ServerFolder, ServerProxy.ComponentStatusFileName);

        public InstalledEngineTests()
        {
            TestAgent.Reset();
            // InstallEngine asserts Installed, so an install that fails stops every test in this
            // class before its body runs.
            TestAgent.InstallEngine();
        }

        [Fact]
        public void Cycle_AppliesLicenceAndProfileAndSendsTheComponentStatus_ThenNothingMore()
        {
            Assert.StartsWith("Placeholder Standard licence", File.ReadAllText(Path.Combine(TestAgent.EngineFolder, "ca.olf")));
            Assert.Equal("1.0.0.0", IntegratedBackupConfig.Instance.AppliedLicenseVersion);
            Assert.True(IntegratedBackupConfig.Instance.IsProfileApplied);
            Assert.Contains("<Destination>/tmp</Destination>", File.ReadAllText(Settings));
            Assert.Null(TestAgent.Error(Action.ApplyingConfig));

            // The sent component gives the installed update 17.0.1897.1 as Version and the display
            // form 5.0.1897.0 separately.
            T_Config component = SentComponent();
            Assert.Equal("BackupManager", component.key1);
            Assert.Equal("17.0.1897.1", TestAgent.Find(component.complexValues, "Version").values[0]);
            Assert.Equal("5.0.1897.0", TestAgent.Find(component.complexValues, "DisplayVersion").values[0]);

            File.Delete(ComponentStatus);
            // Rewriting the same text only moves the write time. The next cycle must leave both
            // that time and the deleted status file as they are, so it neither re-submits the
            // profile nor re-sends the component.
            File.WriteAllText(Settings, File.ReadAllText(Settings));
            DateTime submitted = File.GetLastWriteTimeUtc(Settings);
            TestAgent.Cycle();
            Assert.False(File.Exists(ComponentStatus));
            Assert.Equal(submitted, File.GetLastWriteTimeUtc(Settings));

            // An installer on the catalog below the installed one, or one without a version,
            // reinstalls nothing, and the installed update still gives the component version.
            string catalog = Path.Combine(TestAgent.ServerFolder, ServerProxy.CatalogFileName);
            string original = File.ReadAllText(catalog);
            try
            {
                // "$1" keeps the matched FileId and Platform elements. The first entry adds a
                // lower version, 4.0.2000.0; the second drops the Version element entirely.
                foreach (string installer in new[] { "$1<Version>4.0.2000.0</Version>", "$1" })
                {
                    // Matches the installer entry for any platform written as x and two digits,
                    // and replaces its Version element.
                    File.WriteAllText(catalog, Regex.Replace(original, @"(<FileId>Installer</FileId><Platform>x\d\d</Platform>)<Version>[^<]*</Version>", installer));
                    TestAgent.SetField(IntegratedBackupClient.Instance, "LastComponentStatusUpdateValue", "0.0.0.0");
                    Assert.Equal(IntegratedBackupMaint.IntegratedBackupInstallationStatus.Installed, TestAgent.Cycle());
                    Assert.Equal("17.0.1897.1", TestAgent.Find(SentComponent().complexValues, "Version").values[0]);
                }
            }
            finally
            {
                // Restores the catalog even when an assertion fails, so other tests see the
                // original installer entry.
                File.WriteAllText(catalog, original);
            }
        }

        /// <summary>
        /// The status file holds a serialised T_Config array; only its first element, the
        /// component, is checked.
        /// </summary>
        private static T_Config SentComponent()
        {
            using (FileStream stream = File.OpenRead(ComponentStatus))
            {
                return ((T_Config[])new XmlSerializer(typeof(T_Config[])).Deserialize(stream))[0];
            }
        }

        [Fact]
        public void ProfileWithoutDestinationAccount_IsNotSubmitted_AndEveryProblemIsListed()
        {
            T_Config[] profile = TestAgent.ProfileForThisMachine();
            // Empties the destination account, points at a path that does not exist and enables
            // cloud copy with a vendor URL that cannot parse, giving four separate problems.
            TestAgent.Set(profile, "backupShareUserName", "");
            TestAgent.Set(profile, "backupSharePassword", "");
            TestAgent.Set(profile, "backupShareURL", "/no/such/share");
            TestAgent.Set(profile, "Profile.FileCopy.Destinition.ToCloud", "true");
            TestAgent.Set(profile, "Profile.FileCopy.Destinition.Cloud.vendorUrl", "not a url");
            string applied = File.ReadAllText(Settings);

            TestAgent.Push(profile);
            TestAgent.Cycle();

            string error = TestAgent.Error(Action.ApplyingConfig);
            // All four messages appear, joined by "$$$$$" in this order, so validation collects
            // every problem instead of stopping at the first.
            Assert.Contains("Backup destination username is not set$$$$$Backup destination password is not set$$$$$Backup Manager validation failed for backup destination: Destination /no/such/share is not reachable$$$$$Backup Manager validation failed for Cloud Configuration", error);
            // The settings text is unchanged, so a profile that fails validation is not written to
            // the engine.
            Assert.Equal(applied, File.ReadAllText(Settings));
        }

        [Fact]
        public void WrongAdminPassword_FailsTheConnectionCheck()
        {
            T_Config[] profile = TestAgent.ProfileForThisMachine();
            // The profile holds this password Base64-encoded. The *.docx pattern is a marker that
            // only reaches Settings.xml if the profile is applied.
            TestAgent.Set(profile, "probeAccountPassword", TestAgent.Base64("NotTheInstallPassword"));
            TestAgent.Set(profile, "pattern", "*.docx");

            TestAgent.Push(profile);
            TestAgent.Cycle();

            Assert.Contains("Backup Manager validation unable to connect to D2D using admin credentials", TestAgent.Error(Action.ApplyingConfig));
            Assert.DoesNotContain("*.docx", File.ReadAllText(Settings));
        }

        [Fact]
        public void SameLicenceAgain_IsNotRequired()
        {
            string status;
            // Built with a backslash separator on the module's own directory.
            string licence = IntegratedBackupDownloadValidator.IntegratedBackupDir + "\\OLF\\ca.olf";
            // Applying the same version and type that are already applied returns false and
            // reports NOTREQUIRED.
            Assert.False(new LicenseManager(new AgentLog(log4net.LogManager.GetLogger(typeof(InstalledEngineTests)))).LicenseApply(licence, "1.0.0.0", IntegratedBackupDownloadValidator.LicenseType.Standard, out status));
            Assert.Equal("NOTREQUIRED", status);

            // Changing only the type makes the next cycle apply the licence again. The type is set
            // back to Standard afterwards, since Reset does not touch it.
            IntegratedBackupConfig.Instance.LicenseType = IntegratedBackupDownloadValidator.LicenseType.Advanced;
            TestAgent.Cycle();
            Assert.Contains("Advanced", File.ReadAllText(Path.Combine(TestAgent.EngineFolder, "ca.olf")));
            Assert.Equal(IntegratedBackupDownloadValidator.LicenseType.Advanced, IntegratedBackupConfig.Instance.AppliedLicenseType);
            IntegratedBackupConfig.Instance.LicenseType = IntegratedBackupDownloadValidator.LicenseType.Standard;
        }

        [Fact]
        public void Frozen_FreezesTheEngineOnceAndRecordsTheTime()
        {
            AgentConfigManager.NotifyConfigValue(IntegratedBackupKeys.BACKUP_MANAGER_STATUS, IntegratedBackupKeys.FROZEN_KEY, null);
            TestAgent.Cycle();

            // The first frozen cycle writes the flag and records the time. The second cycle keeps
            // that time and only reports that licence apply was skipped.
            Assert.True(File.Exists(Path.Combine(TestAgent.EngineFolder, "Frozen.flag")));
            DateTime? frozenAt = IntegratedBackupConfig.Instance.FrozenDateTime;
            Assert.NotNull(frozenAt);
            TestAgent.Cycle();
            Assert.Equal(frozenAt, IntegratedBackupConfig.Instance.FrozenDateTime);
            Assert.Equal("Integrated backup license is frozen - skip apply license.", TestAgent.Error(Action.ApplyLicense));
        }

        [Fact]
        public void Branding17_IsAppliedOnce()
        {
            string branding = Path.Combine(TestAgent.EngineFolder, "ProductName.txt");
            Assert.Equal("Backup Manager", File.ReadAllText(branding).Trim());
            Assert.True(IntegratedBackupConfig.Instance.D2D17BrandingHasBeenApplied);

            // The branding file is not recreated after deletion because the config records that
            // branding has been applied.
            File.Delete(branding);
            TestAgent.Cycle();
            Assert.False(File.Exists(branding));
        }
    }
}
