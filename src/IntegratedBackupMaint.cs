/*
 * Receives the server's BackupManager config values through a callback and records them as
 * enabled, frozen and expected-version state in IntegratedBackupConfig. OnConfigValue is hooked up
 * only by Start, so Start must run before the values are notified. The singleton also holds the
 * engine profiles passed from the config reader to the client. It routes status changes into
 * IntegratedBackupConfig and error messages into IntegratedBackupErrorManager.
 */
namespace dradaria.agent.IntegratedBackupMaintenance
{
    using System;
    using dradaria.agent.framework;
    using dradaria.agent.IntegratedBackupD2DClient;
    using dradaria.agent.IntegratedBackupD2D17Client;

    /// <summary>
    /// The part of the module the agent loads. It takes the server's BackupManager values, keeps the
    /// installation status and errors, and holds the engine profile handed from the config reader
    /// to the client.
    /// </summary>
    public class IntegratedBackupMaint
    {
        #region Enums
        public enum IntegratedBackupInstallationStatus
        {
            Unknown,
            NotInstalled,
            Installing,
            Installed,
            InstallationFailed,
            InstallingRebootRequired,
            RebootRequiredBeforeInstall,
            UpdateApply,
            UpdateApplyFailed,
            UpdateRebootRequired,
            Uninstalling,
            UninstallationFailed,
            UninstallingRebootRequired
        }

        /// <summary>
        /// The names serve as error keys through ToString; for example, ApplyBranding gives the key
        /// "ApplyBranding".
        /// </summary>
        public enum IntegratedBackupInstallationCurrentAction
        {
            Downloading,
            Installing,
            Uninstalling,
            ApplyingConfig,
            ApplyLicense,
            ApplyBranding,
            CheckingReboot,
            UpgradeInprogress
        }
        #endregion

        #region Variables
        private static readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(IntegratedBackupMaint)));
        private static readonly IntegratedBackupMaint instance = new IntegratedBackupMaint();
        /// <summary>
        /// The 16 setter fills only this slot, while the 17 setter fills both.
        /// </summary>
        private I_IntegratedBackupD2DConfig m_integratedBackupD2DConfig;
        private I_IntegratedBackupD2D17Config m_integratedBackupD2DConfig17;
        #endregion

        private IntegratedBackupMaint()
        {
        }

        public static IntegratedBackupMaint Instance => instance;

        #region Profile hand-over
        public I_IntegratedBackupD2DConfig IntegratedBackupD2DConfig
        {
            get { return m_integratedBackupD2DConfig; }
            set { m_integratedBackupD2DConfig = value; }
        }

        /// <summary>
        /// A 17 profile is a 16 profile too; it also fills the 16 slot, which freezing reads
        /// whichever family is installed.
        /// </summary>
        public I_IntegratedBackupD2D17Config IntegratedBackupD2DConfig17
        {
            get { return m_integratedBackupD2DConfig17; }
            set
            {
                m_integratedBackupD2DConfig17 = value;
                // Setting IntegratedBackupD2DConfig afterwards replaces only this 16 slot, and the
                // 17 slot keeps the 17 profile.
                m_integratedBackupD2DConfig = value;
            }
        }
        #endregion

        #region Start
        /// <summary>
        /// Registers for the server's BackupManager values.
        /// </summary>
        public void Start()
        {
            // These four keys are registered, but no branch of OnConfigValue matches
            // BACKUP_MANAGER_UPGRADE, so its values reach the warning branch.
            foreach (string key in new[] { IntegratedBackupKeys.BACKUP_MANAGER_STATUS, IntegratedBackupKeys.BACKUP_MANAGER_UPGRADE, IntegratedBackupKeys.BACKUP_MANAGER_FROZEN, IntegratedBackupKeys.VERSION_KEY })
            {
                AgentConfigManager.RegisterForConfigValue(key, OnConfigValue);
            }
            if (Logger.IsInfoEnabled) Logger.Info("IntegratedBackupMaint started.");
        }

        /// <summary>
        /// The branches are tried in order and the first match wins. STATUS with FROZEN_KEY both
        /// enables and freezes, while FROZEN with FROZEN_KEY only freezes. No branch clears Frozen.
        /// Example: STATUS with DISABLED_KEY sets Enabled to FalseState and leaves Frozen as it
        /// was.
        /// </summary>
        private void OnConfigValue(string key, string value)
        {
            if (Logger.IsInfoEnabled) Logger.InfoFormat("Config value received: {0}={1}", key, value);
            if (key == IntegratedBackupKeys.BACKUP_MANAGER_STATUS && value == IntegratedBackupKeys.ENABLED_KEY)
            {
                IntegratedBackupConfig.Instance.Enabled = TriState.TrueState;
            }
            else if (key == IntegratedBackupKeys.BACKUP_MANAGER_STATUS && value == IntegratedBackupKeys.DISABLED_KEY)
            {
                IntegratedBackupConfig.Instance.Enabled = TriState.FalseState;
            }
            else if (key == IntegratedBackupKeys.BACKUP_MANAGER_STATUS && value == IntegratedBackupKeys.FROZEN_KEY)
            {
                IntegratedBackupConfig.Instance.Enabled = TriState.TrueState;
                IntegratedBackupConfig.Instance.Frozen = true;
            }
            else if (key == IntegratedBackupKeys.BACKUP_MANAGER_FROZEN && value == IntegratedBackupKeys.FROZEN_KEY)
            {
                IntegratedBackupConfig.Instance.Frozen = true;
            }
            else if (key == IntegratedBackupKeys.VERSION_KEY)
            {
                // Any value, including an empty one, is stored as received.
                IntegratedBackupConfig.Instance.BackupManageVersionExpectedByNCentral = value;
            }
            else
            {
                if (Logger.IsWarnEnabled) Logger.WarnFormat("Config value {0}={1} ignored.", key, value);
            }
        }
        #endregion

        #region Status
        public void SetInstallationStatusIfRequired(IntegratedBackupInstallationStatus status)
        {
            // Skips the write and the log when the status is unchanged, so repeated calls log only
            // real transitions.
            if (IntegratedBackupConfig.Instance.InstallationStatus != status)
            {
                if (Logger.IsInfoEnabled) Logger.InfoFormat("Installation status: {0} -> {1}", IntegratedBackupConfig.Instance.InstallationStatus, status);
                IntegratedBackupConfig.Instance.InstallationStatus = status;
            }
        }

        /// <summary>
        /// Sets the action's error, or clears it when the message is null.
        /// </summary>
        public void SetErrorMessage_Override(string action, string message)
        {
            // Only null clears the error; an empty message is stored and logged like any other.
            if (message == null)
            {
                IntegratedBackupErrorManager.Instance.ClearError(action);
            }
            else
            {
                IntegratedBackupErrorManager.Instance.SetErrorMessage(action, message);
            }
        }

        public void NewInstallationInfoAvailableTime()
        {
            // Records local time, not UTC.
            IntegratedBackupConfig.Instance.LastNewInstallationInfoAvailableTime = DateTime.Now;
        }
        #endregion
    }
}
