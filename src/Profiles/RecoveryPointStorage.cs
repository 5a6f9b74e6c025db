namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// Copy of recovery points to a second location. Every value is kept as the raw string and
    /// compared as text.
    /// </summary>
    public class RecoveryPointStorage : KeyBase
    {
        /// <summary>
        /// Filled by PopulateCopyRecoveryPointSettings. The list is not read anywhere in this
        /// class.
        /// </summary>
        private List<string> recoveryPointStorageKeys;

        public RecoveryPointStorage()
        {
            recoveryPointStorageKeys = new List<string>();

            PopulateCopyRecoveryPointSettings();
        }

        private String m_enabled;
        private String m_destination;
        private String m_userName;
        private String m_password;

        /// <summary>
        /// Profile.CopyRecoveryPoint.*
        /// </summary>
        private void PopulateCopyRecoveryPointSettings()
        {
            recoveryPointStorageKeys.Add("Profile.CopyRecoveryPoint.enabled");
            recoveryPointStorageKeys.Add("Profile.CopyRecoveryPoint.destination");
            recoveryPointStorageKeys.Add("Profile.CopyRecoveryPoint.userName");
            recoveryPointStorageKeys.Add("Profile.CopyRecoveryPoint.password");
        }
        [ProfileKey("Profile.CopyRecoveryPoint.enabled")]
        public String Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }
        [ProfileKey("Profile.CopyRecoveryPoint.destination")]
        public String Destination
        {
            get { return m_destination; }
            set { m_destination = value; }
        }
        [ProfileKey("Profile.CopyRecoveryPoint.userName")]
        public String UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }
        [ProfileKey("Profile.CopyRecoveryPoint.password")]
        public String Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        /// <summary>
        /// Returns false for a null argument without logging anything. Otherwise every field is
        /// checked and each mismatch is logged; the password logs only a note without values.
        /// </summary>
        public bool Compare(RecoveryPointStorage IN_recoveryPointStorage, AgentLog logger)
        {
            if (IN_recoveryPointStorage == null)
            {
                return false;
            }
            // result starts true and, once it is false, stays false.
            bool result = true;
            bool resultReturned = true;

            resultReturned = (this.Enabled == IN_recoveryPointStorage.Enabled);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("CopyRecoveryPointEnabled", this.Enabled, IN_recoveryPointStorage.Enabled, logger);
            }
            resultReturned = (this.Destination == IN_recoveryPointStorage.Destination);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("CopyRecoveryPointDestination", this.Destination, IN_recoveryPointStorage.Destination, logger);
            }
            resultReturned = (this.UserName == IN_recoveryPointStorage.UserName);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("CopyRecoveryPointUserName", this.UserName, IN_recoveryPointStorage.UserName, logger);
            }
            resultReturned = (this.Password == IN_recoveryPointStorage.Password);
            result = (!result) ? false : resultReturned;
            // Secret field: only a note without the values is logged. The mismatch still counts.
            if ((!resultReturned) && (logger != null) && (logger.IsInfoEnabled)) logger.InfoFormat(" *** NOTE: Different value in profile. Copy Recovery Point Password is different.");

            return result;
        }

    }
}
