/*
 * Checks the module's small parts one at a time. These are the Impersonator, which launches a
 * process under an account and hands back its exit code and output, and the settings singleton's
 * persistence to its file. They also cover how server config values map onto Enabled, Frozen and
 * the expected version, how credentials split into domain and user, and how installer exit codes
 * turn into messages. Every test shares the module's singletons, so the constructor resets them
 * first and a test that changes an untouched value puts it back.
 */
using System;
using System.IO;
using dradaria.agent.framework;
using dradaria.agent.IntegratedBackupMaintenance;
using Xunit;

namespace IntegratedBackupMaintenance.Tests
{
    /// <summary>
    /// The module's own small parts that every job rests on: impersonated launches, its settings
    /// file, the server's BackupManager values, credentials and installer exit codes.
    /// </summary>
    public class FoundationTests
    {
        /// <summary>
        /// Wraps a log4net logger named after this class, so launch messages go to the tests.log
        /// file that TestAgent configures.
        /// </summary>
        private static readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(FoundationTests)));

        public FoundationTests()
        {
            // xUnit builds a new instance for each test, so Reset runs before every test here.
            TestAgent.Reset();
        }

        #region Impersonator
        [Fact]
        public void Impersonator_LaunchesAsAnExistingAccount_AndReturnsExitCodeAndOutput()
        {
            using (Impersonator impersonator = new Impersonator())
            {
                // Succeeds for the account running the tests, even with a null domain and an
                // arbitrary password string.
                Assert.True(impersonator.ImpersonateValidUser(TestAgent.Account, null, "any"));
                string output = null;
                // sh prints one line and exits 3. This checks that rc is the child's exit code and
                // that output is its stdout with the trailing newline from echo trimmed:
                // "launched", not "launched\n".
                int rc = impersonator.GenericLaunch(1, "127.0.0.1", "/bin/sh", "-c \"echo launched; exit 3\"", 60, ref output, Logger);
                Assert.Equal(3, rc);
                Assert.Equal("launched", output);

                // Once impersonation is undone, GenericLaunch throws a plain Exception, so a
                // launch needs an active impersonation.
                impersonator.UndoImpersonation();
                Assert.Throws<Exception>(() => impersonator.GenericLaunch(1, "127.0.0.1", "/bin/true", "", 60, ref output, Logger));
            }
        }

        [Fact]
        public void Impersonator_RefusesAnUnknownAccount()
        {
            using (Impersonator impersonator = new Impersonator())
            {
                // The failed impersonation is remembered, and the later launch reports it in its
                // exception message instead of starting the process.
                Assert.False(impersonator.ImpersonateValidUser("no-such-account", null, "any"));
                string output = null;
                Exception ex = Assert.Throws<Exception>(() => impersonator.GenericLaunch(1, "127.0.0.1", "/bin/true", "", 60, ref output, Logger));
                Assert.Contains("Unable to impersonate", ex.Message);
            }
        }

        [Fact]
        public void Impersonator_ReportsTimeoutForAProcessThatOutlivesIt()
        {
            using (Impersonator impersonator = new Impersonator())
            {
                Assert.True(impersonator.ImpersonateValidUser(TestAgent.Account, null, "any"));
                string output = null;
                // A timeout of 1 against a sleep of 300 makes GenericLaunch return 258 instead of
                // waiting for the child or throwing.
                Assert.Equal(258, impersonator.GenericLaunch(1, "127.0.0.1", "/bin/sleep", "300", 1, ref output, Logger));
            }
            // After the using block ends, no process with the command line "/bin/sleep 300" may
            // remain. /proc cmdline separates arguments with NUL and ends with one, hence the "\0"
            // pieces.
            Assert.DoesNotContain(Directory.GetDirectories("/proc"), dir => CommandLine(dir) == "/bin/sleep\0" + "300\0");
        }

        /// <summary>
        /// Reads one process's cmdline. A process can exit between the directory listing and the
        /// read, or be unreadable, so any failure gives null, which never matches.
        /// </summary>
        private static string CommandLine(string procDir)
        {
            try
            {
                return File.ReadAllText(Path.Combine(procDir, "cmdline"));
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        [Fact]
        public void IntegratedBackupConfig_KeepsItsValuesAcrossSaveAndFreshLoad_WithTheAccountUnreadable()
        {
            // No Save call follows the setters, so the fresh load below only sees these values if
            // each setter writes the file itself.
            IntegratedBackupConfig config = IntegratedBackupConfig.Instance;
            DateTime frozenAt = new DateTime(2026, 1, 2, 3, 4, 5, 678);
            config.IntegratedBackupUser = "backupadmin";
            config.IntegratedBackupPassword = "Pa55word!";
            config.Enabled = TriState.TrueState;
            config.FrozenDateTime = frozenAt;
            config.LicenseType = IntegratedBackupDownloadValidator.LicenseType.SBS;
            config.MinimumDiskRequiredInMB = 700;

            // Passing true lets Activator use the non-public constructor. The result is a second
            // object that loads from the same file instead of returning the cached singleton.
            IntegratedBackupConfig loaded = (IntegratedBackupConfig)Activator.CreateInstance(typeof(IntegratedBackupConfig), true);

            Assert.Equal("backupadmin", loaded.IntegratedBackupUser);
            Assert.Equal("Pa55word!", loaded.IntegratedBackupPassword);
            Assert.Equal(TriState.TrueState, loaded.Enabled);
            Assert.Equal(frozenAt, loaded.FrozenDateTime);
            Assert.Equal(IntegratedBackupDownloadValidator.LicenseType.SBS, loaded.LicenseType);
            // The property is unsigned, hence the 700u literal.
            Assert.Equal(700u, loaded.MinimumDiskRequiredInMB);
            // The loaded user and password match while the raw file text contains neither, so both
            // are stored in a form other than as written.
            string file = File.ReadAllText(config.FilePath);
            Assert.DoesNotContain("backupadmin", file);
            Assert.DoesNotContain("Pa55word!", file);
            // Reset does not touch the minimum disk size, so it is set back to 600 for the tests
            // that follow.
            config.MinimumDiskRequiredInMB = 600;
        }

        [Fact]
        public void ServerValues_ReachEnabledFrozenAndExpectedVersion()
        {
            IntegratedBackupConfig config = IntegratedBackupConfig.Instance;
            // Stands in for the server sending a status value: "true" maps to TrueState and
            // "false" to FalseState with Frozen cleared.
            AgentConfigManager.NotifyConfigValue(IntegratedBackupKeys.BACKUP_MANAGER_STATUS, "true", null);
            Assert.Equal(TriState.TrueState, config.Enabled);
            AgentConfigManager.NotifyConfigValue(IntegratedBackupKeys.BACKUP_MANAGER_STATUS, "false", null);
            Assert.Equal(TriState.FalseState, config.Enabled);
            Assert.False(config.Frozen);
            // "frozen" counts as enabled and also sets Frozen.
            AgentConfigManager.NotifyConfigValue(IntegratedBackupKeys.BACKUP_MANAGER_STATUS, "frozen", null);
            Assert.Equal(TriState.TrueState, config.Enabled);
            Assert.True(config.Frozen);
            AgentConfigManager.NotifyConfigValue(IntegratedBackupKeys.VERSION_KEY, "17.0.1897.1", null);
            Assert.Equal("17.0.1897.1", config.BackupManageVersionExpectedByNCentral);

            // An unrecognised value such as "maybe" leaves Enabled at its previous TrueState
            // instead of resetting it.
            AgentConfigManager.NotifyConfigValue(IntegratedBackupKeys.BACKUP_MANAGER_STATUS, "maybe", null);
            Assert.Equal(TriState.TrueState, config.Enabled);
        }

        [Fact]
        public void GetInstallCredentials_SplitsDomainAndKeepsABareUser()
        {
            // A backslash splits the name into domain and user. Without one, the domain is null
            // and the whole string is the user.
            InstallCredentials withDomain = IntegratedBackupClient.Instance.GetInstallCredentials(@"OFFICE\backupadmin", "pw");
            Assert.Equal("OFFICE", withDomain.domainName);
            Assert.Equal("backupadmin", withDomain.userName);
            Assert.Equal("pw", withDomain.secPass);

            InstallCredentials bare = IntegratedBackupClient.Instance.GetInstallCredentials("backupadmin", "pw");
            Assert.Null(bare.domainName);
            Assert.Equal("backupadmin", bare.userName);
        }

        [Fact]
        public void ActionResult_GivesTheMessageOfAKnownCode()
        {
            // Code 1603 has a known message. An unknown code such as 4242 gives null, and both
            // output strings are kept unchanged.
            Assert.Equal("Fatal error occurred during installation.", new ActionResult(1603, "", "").ExitMessage);
            Assert.Null(new ActionResult(4242, "", "").ExitMessage);
            ActionResult withOutput = new ActionResult(0, "installed", "warning");
            Assert.Equal("installed", withOutput.StandartOutput);
            Assert.Equal("warning", withOutput.ErrorOutput);
        }
    }
}
