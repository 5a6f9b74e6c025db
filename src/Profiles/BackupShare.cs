namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// Backup share sent with the profile. Used as the machine backup destination when the
    /// profile does not bring its own. Not part of the profile comparison.
    /// </summary>
    public class BackupShare
    {
        /// <summary>
        /// Filled by PopulateBackupShare. The list is not read anywhere in this class.
        /// </summary>
        private List<string> backupShareKeys;

        public BackupShare()
        {
            backupShareKeys = new List<string>();

            PopulateBackupShare();
        }

        private String m_backupShareURL;
        private String m_backupShareAccountUserName;
        private String m_backupShareAccountPassword;

        /// <summary>
        /// backupShareURL
        /// backupShareUserName
        /// backupSharePassword
        /// </summary>
        private void PopulateBackupShare()
        {
            backupShareKeys.Add("backupShareURL");
            backupShareKeys.Add("backupShareUserName");
            backupShareKeys.Add("backupSharePassword");
        }
        [ProfileKey("backupShareURL")]
        public String BackupShareURL
        {
            get { return m_backupShareURL; }
            set { m_backupShareURL = value; }
        }
        [ProfileKey("backupShareUserName")]
        public String BackupShareAccountUserName
        {
            get { return m_backupShareAccountUserName; }
            set { m_backupShareAccountUserName = value; }
        }
        [ProfileKey("backupSharePassword")]
        public String BackupShareAccountPassword
        {
            get { return m_backupShareAccountPassword; }
            set { m_backupShareAccountPassword = value; }
        }

    }
}
