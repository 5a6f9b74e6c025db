namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// Device override of the machine backup sources. When UseProfileSettings is "false" the
    /// reader copies FullMachineBackup and Sources into MachineBackupSettings.
    /// </summary>
    public class BackupSourceOverwrites
    {
        /// <summary>
        /// Filled by PopulateBackupSource. The list is not read anywhere in this class.
        /// </summary>
        private List<string> backupSourceOverwritesKeys;

        public BackupSourceOverwrites()
        {
            backupSourceOverwritesKeys = new List<string>();

            PopulateBackupSource();
        }

        private String m_useProfileSettings;
        private String m_fullMachineBackup;
        private String m_sources;

        /// <summary>
        /// useProfileSettings
        /// fullMachineBackup
        /// sources
        /// </summary>
        private void PopulateBackupSource()
        {
            backupSourceOverwritesKeys.Add("useProfileSettings");
            backupSourceOverwritesKeys.Add("fullMachineBackup");
            backupSourceOverwritesKeys.Add("sources");
        }
        [ProfileKey("useProfileSettings")]
        public String UseProfileSettings
        {
            get { return m_useProfileSettings; }
            set { m_useProfileSettings = value; }
        }
        [ProfileKey("fullMachineBackup")]
        public String FullMachineBackup
        {
            get { return m_fullMachineBackup; }
            set { m_fullMachineBackup = value; }
        }
        /// <summary>
        /// Several source values are joined with commas by the reader, e.g. "C:,D:".
        /// </summary>
        [ProfileKey("sources")]
        public String Sources
        {
            get { return m_sources; }
            set { m_sources = value; }
        }

    }
}
