namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// Device override of the file copy sources. When UseProfileSettings is "false" the reader
    /// replaces the whole archive configuration with the device's policies.
    /// </summary>
    public class FileCopySourceOverwrites
    {
        /// <summary>
        /// Filled by PopulateFileCopySource. The list is not read anywhere in this class.
        /// </summary>
        private List<string> fileCopySourceOverwritesKeys;

        public FileCopySourceOverwrites()
        {
            fileCopySourceOverwritesKeys = new List<string>();

            PopulateFileCopySource();
        }

        private String m_useProfileSettings;

        /// <summary>
        /// useProfileSettings
        /// </summary>
        private void PopulateFileCopySource()
        {
            fileCopySourceOverwritesKeys.Add("useProfileSettings");
        }
        [ProfileKey("useProfileSettings")]
        public String UseProfileSettings
        {
            get { return m_useProfileSettings; }
            set { m_useProfileSettings = value; }
        }

    }
}
