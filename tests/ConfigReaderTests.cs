/*
 * Tests how profile pushes flow through to the backup settings. Each test builds a sample T_Config
 * profile tree with TestAgent, edits single values by key, and pushes it the way the agent does.
 * It then checks two results: the config handed to IntegratedBackupMaint, and the account, license
 * and enabled state kept on IntegratedBackupConfig.Instance. Those singletons, along with
 * IntegratedBackupConfigReader.Instance, carry state from one push to the next, so each test
 * begins from TestAgent.Reset.
 */
using dradaria.agent.framework.serverproxy;
using dradaria.agent.IntegratedBackupMaintenance;
using Microsoft.Win32;
using Xunit;
using D2DConfig = dradaria.agent.IntegratedBackupMaintenance.IntegratedBackupD2DClient.IntegratedBackupD2DConfig;

namespace IntegratedBackupMaintenance.Tests
{
    /// <summary>
    /// Profile pushes through IntegratedBackupConfigReader.create, as the agent makes them.
    /// </summary>
    public class ConfigReaderTests
    {
        /// <summary>
        /// xUnit creates a new instance of this class for every test, so this constructor runs
        /// before each one and the shared singletons start every test from the same state.
        /// </summary>
        public ConfigReaderTests()
        {
            TestAgent.Reset();
        }

        /// <summary>
        /// Reads the config most recently handed to IntegratedBackupMaint; a cast of null stays
        /// null, which is what lets the tests assert that nothing was handed on.
        /// </summary>
        private static D2DConfig Handed()
        {
            return (D2DConfig)IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig;
        }

        [Fact]
        public void SampleProfile_IsHandedOnAsAnEngineConfigCarryingItsValues()
        {
            T_Config[] profile = TestAgent.SampleProfile();
            TestAgent.Set(profile, "backupLicenseType", "BackupManagerAdvanced");

            TestAgent.Push(profile);

            D2DConfig config = Handed();
            Assert.Equal("/tmp", config.BackupConfig.Destination);
            Assert.Equal("shareuser", config.BackupConfig.UserName);
            Assert.Equal("SharePass1", config.BackupConfig.Password);
            Assert.Equal("root", config.BackupConfig.AdminUserName);
            Assert.Equal("ProbePass1", config.BackupConfig.AdminPassword);
            Assert.Equal("/home,/srv", config.BackupConfig.Sources);
            Assert.Equal("root", IntegratedBackupConfig.Instance.IntegratedBackupUser);
            Assert.Equal("ProbePass1", IntegratedBackupConfig.Instance.IntegratedBackupPassword);
            // The license type pushed as "BackupManagerAdvanced" is expected to come through as
            // the Advanced enum value.
            Assert.Equal(IntegratedBackupDownloadValidator.LicenseType.Advanced, IntegratedBackupConfig.Instance.LicenseType);
            Assert.Equal(TriState.TrueState, IntegratedBackupConfig.Instance.Enabled);

            Assert.True(config.ArchiveConfig.ArchiveAfterBackup);
            Assert.Equal("CopyPass1", config.ArchiveConfig.ArchiveDestinationPassword);
            Assert.Equal("ExampleSecret", config.ArchiveConfig.CloudConfig.ArchiveCloudDest.SecretAccessKey);
            Assert.Equal("us-east-1", config.ArchiveConfig.CloudConfig.ArchiveCloudDest.BucketRegion);
            Assert.Equal(2, config.ArchiveConfig.ArchiveSourceConfigs.Length);
            Assert.Equal("/home", config.ArchiveConfig.ArchiveSourceConfigs[0].SourcePath);
            Assert.Equal(new[] { "include", "exclude" }, System.Array.ConvertAll(config.ArchiveConfig.ArchiveSourceConfigs[0].ArchiveSrcFiltersConfig, f => f.FilterType));
            Assert.Equal("*.tmp", config.ArchiveConfig.ArchiveSourceConfigs[0].ArchiveSrcFiltersConfig[1].Pattern);
            // The first archive source has no DeleteSource value and reads back as null, while the
            // second carries the string "false"; absent values are not defaulted.
            Assert.Null(config.ArchiveConfig.ArchiveSourceConfigs[0].DeleteSource);
            Assert.Equal("false", config.ArchiveConfig.ArchiveSourceConfigs[1].DeleteSource);
            Assert.Equal("true", config.TrayMonitorNotification);
            // Puts the license type on the shared instance back to Standard after the checks.
            IntegratedBackupConfig.Instance.LicenseType = IntegratedBackupDownloadValidator.LicenseType.Standard;
        }

        [Fact]
        public void SameProfileOnceApplied_IsNotHandedOnAgain_AChangedOneIs()
        {
            TestAgent.Push(TestAgent.SampleProfile());
            // With the profile marked applied and the handed config cleared, a second push of an
            // identical profile must hand nothing on.
            IntegratedBackupConfig.Instance.IsProfileApplied = true;
            IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig = null;

            TestAgent.Push(TestAgent.SampleProfile());
            Assert.Null(Handed());

            T_Config[] changed = TestAgent.SampleProfile();
            TestAgent.Set(changed, "pattern", "*.docx");
            // Clears the cached config before pushing the changed profile; the check at 927
            // expects the cache to still be null after that profile has been handed on.
            IntegratedBackupConfigReader.Instance.IntegratedBackupD2DConfigCached = null;
            TestAgent.Push(changed);
            Assert.Equal("*.docx", Handed().ArchiveConfig.ArchiveSourceConfigs[0].ArchiveSrcFiltersConfig[0].Pattern);
            Assert.Null(IntegratedBackupConfigReader.Instance.IntegratedBackupD2DConfigCached);
        }

        [Fact]
        public void SameProfileNotYetApplied_IsHandedOnAgain()
        {
            TestAgent.Push(TestAgent.SampleProfile());
            // Here IsProfileApplied is left unset, so pushing the same profile again must still
            // hand a config on.
            IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig = null;

            TestAgent.Push(TestAgent.SampleProfile());
            Assert.NotNull(Handed());
        }

        [Fact]
        public void DeviceOverrides_ReplaceSourcesAndPolicies_WhenTheGroupIsUsed()
        {
            T_Config[] profile = TestAgent.SampleProfile();
            TestAgent.Set(profile, "useDeviceConfigGroup", "true");
            // Find returns the override group's node, and Set works on that node's children, so
            // useProfileSettings changes inside the group rather than at the top level.
            TestAgent.Set(TestAgent.Find(profile, "fileCopySourceOverwrites").complexValues, "useProfileSettings", "false");

            TestAgent.Push(profile);

            D2DConfig config = Handed();
            Assert.Equal("/var", config.BackupConfig.Sources);
            Assert.Equal("true", config.BackupConfig.BackupVolumesFullMachine);
            Assert.Single(config.ArchiveConfig.ArchiveSourceConfigs);
            Assert.Equal("/var", config.ArchiveConfig.ArchiveSourceConfigs[0].SourcePath);
        }

        [Fact]
        public void AccountFromTheProfile_WhenUseProfileCredentials()
        {
            T_Config[] profile = TestAgent.SampleProfile();
            TestAgent.Set(profile, "Profile.Admin.useProfileCredentials", "true");
            TestAgent.Set(profile, "Profile.Admin.userName", "profileadmin");
            // The password goes into the profile Base64-encoded and is expected back decoded, for
            // example AdminPass1.
            TestAgent.Set(profile, "Profile.Admin.password", TestAgent.Base64("AdminPass1"));
            TestAgent.Set(profile, "Profile.Destination.useProfileDestination", "true");
            TestAgent.Set(profile, "Profile.Destination.path", "/srv/backups");

            TestAgent.Push(profile);

            Assert.Equal("profileadmin", IntegratedBackupConfig.Instance.IntegratedBackupUser);
            Assert.Equal("AdminPass1", IntegratedBackupConfig.Instance.IntegratedBackupPassword);
            Assert.Equal("/srv/backups", Handed().BackupConfig.Destination);
            Assert.True(Handed().BackupConfig.UseProfileDestination);
        }

        [Fact]
        public void UseInstallDate_TakesTheManagedEngineInstallDate()
        {
            // Writes an uninstall entry with a DisplayName and an InstallDate in yyyyMMdd form;
            // 20240305 is expected back as the start date 2024-03-05.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\arcserve Unified Data Protection"))
            {
                key.SetValue("DisplayName", "arcserve Unified Data Protection");
                key.SetValue("InstallDate", "20240305");
            }

            TestAgent.Push(TestAgent.SampleProfile());

            Assert.Equal("2024-03-05", Handed().BackupConfig.BackupStartDate);
        }

        [Fact]
        public void PushWithoutMachineBackupSettings_KeepsThePreviousProfile()
        {
            TestAgent.Push(TestAgent.SampleProfile());
            D2DConfig previous = Handed();

            T_Config[] profile = TestAgent.SampleProfile();
            T_Config root = profile[0];
            // Drops the "Machine Backup Settings" child from the profile's root. Pushing what
            // remains must leave the previously handed config as the very same instance.
            root.complexValues = System.Array.FindAll(root.complexValues, c => c.key1 != "Machine Backup Settings");
            TestAgent.Push(profile);

            Assert.Same(previous, Handed());
            // After IsProfileApplied is cleared, pushing the full profile again hands on a new
            // config object.
            IntegratedBackupConfig.Instance.IsProfileApplied = false;
            TestAgent.Push(TestAgent.SampleProfile());
            Assert.NotSame(previous, Handed());
        }

        [Fact]
        public void EmptyPush_ChangesNothing()
        {
            // Covers three pushes: null, an empty array, and a root with no children. None of them
            // may hand on a config, and Enabled must stay UnknownState.
            TestAgent.Push(null);
            TestAgent.Push(new T_Config[0]);
            TestAgent.Push(new[] { new T_Config { key1 = "IntegratedBackupProfile" } });

            Assert.Null(IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig);
            Assert.Equal(TriState.UnknownState, IntegratedBackupConfig.Instance.Enabled);
        }
    }
}
