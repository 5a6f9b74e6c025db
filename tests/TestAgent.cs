/*
 * Sets up the state every test class shares. The static constructor points the module's registry,
 * program files, home, PATH and log into a run folder beside the test binaries and starts the
 * module once. Reset puts the registry, engine folder, config, recorded errors and pushed profiles
 * back to a state with nothing installed. Profile helpers load the sample profile from the server
 * folder, find and overwrite values by key and push it to the reader. Cycle runs one maintenance
 * routine and returns the status it leaves. The static constructor runs on first use of any
 * member, which in practice is the Reset call in a test constructor.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using dradaria.agent.framework;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.IntegratedBackupMaintenance;
using dradaria.agent.IntegratedBackupMaintenance.Profiles;
using Microsoft.Win32;
using Xunit;

namespace IntegratedBackupMaintenance.Tests
{
    /// <summary>
    /// The agent the tests stand in for: its machine state (registry, engine folder, home) in a
    /// folder of the test run's own, reset to "nothing installed" before each test.
    /// </summary>
    public static class TestAgent
    {
        /// <summary>
        /// Everything the tests create lives under this folder beside the test binaries.
        /// </summary>
        public static readonly string RunFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "run");
        public static readonly string ProgramFiles = Path.Combine(RunFolder, "ProgramFiles");
        public static readonly string EngineFolder = Path.Combine(ProgramFiles, "arcserve Unified Data Protection");
        /// <summary>
        /// Read from ServerProxy on each use, not fixed here.
        /// </summary>
        public static string ServerFolder => ServerProxy.Instance.ServerFolder;
        /// <summary>
        /// The user running the tests, the one account that impersonation and installs succeed for.
        /// </summary>
        public static readonly string Account = Environment.UserName;

        static TestAgent()
        {
            // The test runner's app domain names its base without the trailing separator that an
            // agent's own process has, and the module appends file names to it directly.
            AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AppDomain.CurrentDomain);
            if (!setup.ApplicationBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                setup.ApplicationBase += Path.DirectorySeparatorChar;
            }
            // Mono keeps its registry emulation at this path, so Registry.LocalMachine writes land
            // inside the run folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(RunFolder, "registry"));
            // Makes EngineFolder the path the engine installs into.
            Environment.SetEnvironmentVariable("ProgramFiles", ProgramFiles);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(RunFolder, "home"));
            // Where Process.Start finds the taskkill.exe stand-in built beside the module.
            Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // AppendToFile false makes each run start a new tests.log.
            log4net.Config.BasicConfigurator.Configure(new log4net.Appender.FileAppender
            {
                File = Path.Combine(RunFolder, "tests.log"),
                AppendToFile = false,
                Layout = new log4net.Layout.PatternLayout("%date %-5level %logger - %message%newline")
            });
            // Started once, after the environment and logging are set, so the module begins with
            // these paths in place.
            IntegratedBackupMaint.Instance.Start();
        }

        public static void Reset()
        {
            // Passing false lets DeleteSubKeyTree do nothing when the key is already absent.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\CA", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", false);
            if (Directory.Exists(ProgramFiles))
            {
                Directory.Delete(ProgramFiles, true);
            }
            // File.Delete does not throw when the file is missing, only when its folder is.
            File.Delete(Path.Combine(ServerFolder, ServerProxy.ComponentStatusFileName));

            IntegratedBackupConfig config = IntegratedBackupConfig.Instance;
            config.InstallationStatus = IntegratedBackupMaint.IntegratedBackupInstallationStatus.Unknown;
            config.Enabled = TriState.UnknownState;
            config.Frozen = false;
            config.FrozenDateTime = null;
            config.RebootPendingTime = null;
            config.IsProfileApplied = false;
            config.AppliedLicenseVersion = string.Empty;
            config.D2D17BrandingHasBeenApplied = false;
            config.BackupManageVersionExpectedByNCentral = null;
            // Saved so that any fresh load of the settings file also sees the reset values.
            config.Save();
            ApplianceConfig.Instance.RebootScheduleConfigured = true;
            // Clears the error of every action name, plus InitialValidation, which is not one of
            // the actions.
            foreach (string action in Enum.GetNames(typeof(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction)))
            {
                IntegratedBackupErrorManager.Instance.ClearError(action);
            }
            IntegratedBackupErrorManager.Instance.ClearError("InitialValidation");
            // Drops pushed profile configs and gives the reader a new empty profile, so no earlier
            // push carries over.
            IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig = null;
            IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig17 = null;
            SetField(IntegratedBackupConfigReader.Instance, "profile", new Profile());
            SetField(IntegratedBackupClient.Instance, "LastComponentStatusUpdateValue", "0.0.0.0");
        }

        public static void SetField(object target, string name, object value)
        {
            // Sets a private instance field. A misspelt name fails with NullReferenceException,
            // since GetField then returns null.
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        #region Profiles
        public static T_Config[] SampleProfile()
        {
            using (FileStream stream = File.OpenRead(Path.Combine(ServerFolder, "SampleProfile.xml")))
            {
                return (T_Config[])new XmlSerializer(typeof(T_Config[])).Deserialize(stream);
            }
        }

        /// <summary>
        /// The first node under the profile's root with that key, at any depth.
        /// </summary>
        public static T_Config Find(T_Config[] nodes, string key)
        {
            // Searches depth first and treats null children as empty, so the first match in
            // document order wins.
            foreach (T_Config node in nodes ?? new T_Config[0])
            {
                T_Config found = node.key1 == key ? node : Find(node.complexValues, key);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static void Set(T_Config[] profile, string key, params string[] values)
        {
            // Replaces the node's whole values array. An unknown key fails with
            // NullReferenceException because Find returns null.
            Find(profile, key).values = values;
        }

        public static string Base64(string text)
        {
            // Encodes the UTF-8 bytes; for example "ab" becomes "YWI=".
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The sample profile with this machine's account as the one the engine installs with.
        /// </summary>
        public static T_Config[] ProfileForThisMachine()
        {
            T_Config[] profile = SampleProfile();
            Set(profile, "probeAccountUserName", Account);
            return profile;
        }

        public static void Push(T_Config[] profile)
        {
            // Hands the profile to the reader, as a profile from the server would arrive.
            IntegratedBackupConfigReader.Instance.create(profile);
        }
        #endregion

        #region Cycles
        public static IntegratedBackupMaint.IntegratedBackupInstallationStatus Cycle()
        {
            // Runs one maintenance routine and returns the status it saved in the config.
            IntegratedBackupClient.Instance.ExecuteD2DRoutine();
            return IntegratedBackupConfig.Instance.InstallationStatus;
        }

        /// <summary>
        /// Pushes the profile and runs the cycles that install, update and reboot the engine.
        /// </summary>
        public static void InstallEngine()
        {
            Push(ProfileForThisMachine());
            // Install, update and reboot take up to three cycles; the loop stops early once the
            // status reaches Installed.
            for (int i = 0; i < 3 && IntegratedBackupConfig.Instance.InstallationStatus != IntegratedBackupMaint.IntegratedBackupInstallationStatus.Installed; i++)
            {
                Cycle();
            }
            Assert.Equal(IntegratedBackupMaint.IntegratedBackupInstallationStatus.Installed, IntegratedBackupConfig.Instance.InstallationStatus);
        }

        public static string Error(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction action)
        {
            // Errors are stored under the action's enum name.
            return IntegratedBackupErrorManager.Instance.GetErrorMessage(action.ToString());
        }
        #endregion
    }
}
