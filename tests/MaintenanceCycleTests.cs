/*
 * Drives the module from a machine with nothing installed through whole maintenance cycles. Each
 * test checks the status a cycle returns along with the registry values, engine folder and errors
 * it leaves behind. The main path takes three cycles: an install that needs a reboot, an update
 * that needs a reboot, then Installed; disabling the module makes the next cycle uninstall. The
 * other tests each break one input, such as the account, its password, the installer on the server
 * or the reboot window, and check which action records which localised error.
 */
using System;
using System.IO;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;
using dradaria.agent.IntegratedBackupD2D17Client;
using dradaria.agent.IntegratedBackupMaintenance;
using dradaria.agent.Reboot;
using Microsoft.Win32;
using Xunit;
using Status = dradaria.agent.IntegratedBackupMaintenance.IntegratedBackupMaint.IntegratedBackupInstallationStatus;
using Action = dradaria.agent.IntegratedBackupMaintenance.IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction;

namespace IntegratedBackupMaintenance.Tests
{
    /// <summary>
    /// Maintenance cycles from an absent engine: download, install, update, reboot, uninstall.
    /// </summary>
    public class MaintenanceCycleTests
    {
        /// <summary>
        /// The install writes Version here, and the update writes UpdateVersion. Both vanish on
        /// uninstall, so Value then returns null.
        /// </summary>
        private const string InstallPathKey = @"SOFTWARE\CA\ARCserve Unified Data Protection\Engine\InstallPath";

        public MaintenanceCycleTests()
        {
            TestAgent.Reset();
        }

        [Fact]
        public void Cycles_InstallRebootUpdateThenUninstall()
        {
            TestAgent.Push(TestAgent.ProfileForThisMachine());
            // After the first cycle, the system startup time must be no earlier than this, which
            // shows the reboot was carried out.
            DateTime before = DateTime.Now;

            Assert.Equal(Status.InstallingRebootRequired, TestAgent.Cycle());
            Assert.True(SystemTicks.GetSystemStartupTime() >= before);
            // The first line of Admin.dat names the account the engine was installed with.
            Assert.Equal(TestAgent.Account, File.ReadAllLines(Path.Combine(TestAgent.EngineFolder, "Admin.dat"))[0]);
            // The install records a three-part version; the next cycle's update adds the four-part
            // 5.0.1897.0.
            Assert.Equal("5.0.1897", Value(InstallPathKey, "Version"));
            Assert.Equal("Backup Manager", Value(@"SOFTWARE\CA\ARCserve Unified Data Protection\Engine\Customization", "ProductName"));

            Assert.Equal(Status.UpdateRebootRequired, TestAgent.Cycle());
            Assert.Equal("5.0.1897.0", Value(InstallPathKey, "UpdateVersion"));

            Assert.Equal(Status.Installed, TestAgent.Cycle());
            // Reads both registry strings back as Version objects, keeping the three- and
            // four-part forms.
            D2DInstalledVersionInfo versions = IntegratedBackupMaintUtility.GetVersionFromRegistry();
            Assert.Equal(new Version(5, 0, 1897), versions.ProductVersion);
            Assert.Equal(new Version(5, 0, 1897, 0), versions.UpdateVersion);
            Assert.Null(TestAgent.Error(Action.Installing));

            // With the module disabled, the next cycle uninstalls, removing the engine folder and
            // registry version and clearing the applied licence version.
            IntegratedBackupConfig.Instance.Enabled = TriState.FalseState;
            Assert.Equal(Status.NotInstalled, TestAgent.Cycle());
            Assert.False(Directory.Exists(TestAgent.EngineFolder));
            Assert.Null(Value(InstallPathKey, "Version"));
            Assert.Equal(string.Empty, IntegratedBackupConfig.Instance.AppliedLicenseVersion);
        }

        [Fact]
        public void UnknownAccount_EndsInstallationFailedWithTheImpersonationError()
        {
            T_Config[] profile = TestAgent.SampleProfile();
            // An account that does not exist fails the install with error 003 under Installing,
            // and no engine folder is created.
            TestAgent.Set(profile, "probeAccountUserName", "no-such-account");
            TestAgent.Push(profile);

            Assert.Equal(Status.InstallationFailed, TestAgent.Cycle());
            Assert.Equal(NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_003"), TestAgent.Error(Action.Installing));
            Assert.False(Directory.Exists(TestAgent.EngineFolder));
        }

        [Fact]
        public void EmptyAccountPassword_StopsBeforeAnyDownload()
        {
            T_Config[] profile = TestAgent.ProfileForThisMachine();
            TestAgent.Set(profile, "probeAccountPassword", "");
            TestAgent.Push(profile);
            // The installer zip is removed first, so its absence afterwards shows the cycle
            // stopped at initial validation (error 002) before any download.
            File.Delete(Path.Combine(dradaria.agent.IntegratedBackupMaintenance.IntegratedBackupDownloadValidator.IntegratedBackupDir, IntegratedBackupClient.InstallerZIPFileName));

            Assert.Equal(Status.InstallationFailed, TestAgent.Cycle());
            Assert.Equal(NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_002"), IntegratedBackupErrorManager.Instance.GetErrorMessage("InitialValidation"));
            Assert.False(File.Exists(Path.Combine(IntegratedBackupDownloadValidator.IntegratedBackupDir, IntegratedBackupClient.InstallerZIPFileName)));
        }

        [Fact]
        public void CatalogWithoutTheInstaller_EndsWithTheDownloadError()
        {
            string installer = Path.Combine(TestAgent.ServerFolder, IntegratedBackupClient.InstallerZIPFileName);
            string aside = installer + ".aside";
            // With the installer moved aside, the download error begins with message 008 followed
            // by the installer's server path and also contains message 009.
            File.Move(installer, aside);
            try
            {
                TestAgent.Push(TestAgent.ProfileForThisMachine());
                TestAgent.Cycle();

                string error = TestAgent.Error(Action.Downloading);
                Assert.StartsWith(NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_008") + installer, error);
                Assert.Contains(NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_009"), error);
                Assert.False(Directory.Exists(TestAgent.EngineFolder));
            }
            finally
            {
                // Puts the installer back even when an assertion fails, since every other install
                // test needs it.
                File.Move(aside, installer);
            }
        }

        [Fact]
        public void NoRebootWindow_KeepsTheRebootPendingWithTheCheckingRebootError()
        {
            // Reset turns reboot scheduling back on for the other tests.
            ApplianceConfig().RebootScheduleConfigured = false;
            TestAgent.Push(TestAgent.ProfileForThisMachine());

            Assert.Equal(Status.InstallingRebootRequired, TestAgent.Cycle());
            // Both cycles stay at InstallingRebootRequired, and the reboot is left pending instead
            // of being dropped.
            Assert.Equal(Status.InstallingRebootRequired, TestAgent.Cycle());
            Assert.Equal("Automatic reboot disabled - system requires a manual reboot.", TestAgent.Error(Action.CheckingReboot));
            Assert.Equal(MaintenanceDataType.RebootActivity, RebootManager.Instance.PendingReboot);
        }

        [Fact]
        public void ProfilePushedWhileTheCatalogOffers17_IsHandedOnAs17Config()
        {
            TestAgent.Push(TestAgent.ProfileForThisMachine());

            // The pushed profile is stored in the 17 config slot, and the factory reports
            // Seventeen as the supported version.
            Assert.IsType<IntegratedBackupD2D17Config>(IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig17);
            Assert.Equal(D2DClientFactory.SupportedVersion.Seventeen, D2DClientFactory.Instance.GetSupportedVersion());
        }

        /// <summary>
        /// The ?. operator makes a missing key give null instead of throwing.
        /// </summary>
        private static object Value(string key, string name)
        {
            using (RegistryKey opened = Registry.LocalMachine.OpenSubKey(key))
            {
                return opened?.GetValue(name);
            }
        }

        /// <summary>
        /// Fully qualified because this method's own name hides the type of the same name inside
        /// the class.
        /// </summary>
        private static dradaria.agent.framework.ApplianceConfig ApplianceConfig()
        {
            return dradaria.agent.framework.ApplianceConfig.Instance;
        }
    }
}
