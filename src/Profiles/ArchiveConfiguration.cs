namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// All file copy sources (policies with their rules) of the profile, in the order received.
    /// </summary>
    public class ArchiveConfiguration : KeyBase
    {
        public ArchiveConfiguration()
        {
            m_archiveSourceInfoConfigurations = new List<ArchiveSourceInfoConfiguration>();
        }

        #region Class Variables

        private List<ArchiveSourceInfoConfiguration> m_archiveSourceInfoConfigurations;

        #endregion Class Variables

        #region External Properties

        public List<ArchiveSourceInfoConfiguration> ArchiveSourceInfoConfigurations
        {
            get { return m_archiveSourceInfoConfigurations; }
        }

        #endregion External Properties

        public void AddArchiveSourceInfoConfiguration(ArchiveSourceInfoConfiguration IN_archiveSourceInfoConfiguration)
        {
            m_archiveSourceInfoConfigurations.Add(IN_archiveSourceInfoConfiguration);
        }

        /// <summary>
        /// Returns false for a null argument without logging anything. Otherwise compares the
        /// number of sources, then each source in order. Sources in a different order count as
        /// different.
        /// </summary>
        public bool Compare(ArchiveConfiguration IN_archiveConfiguration, AgentLog logger)
        {
            if (IN_archiveConfiguration == null)
            {
                return false;
            }
            bool result = true;
            bool resultReturned = true;

            resultReturned = (this.ArchiveSourceInfoConfigurations.Count == IN_archiveConfiguration.ArchiveSourceInfoConfigurations.Count);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("ArchiveSourceInfoConfigurationsCount", this.ArchiveSourceInfoConfigurations.Count.ToString(), IN_archiveConfiguration.ArchiveSourceInfoConfigurations.Count.ToString(), logger);
                // Sources cannot be paired up when the counts differ.
                return result;
            }

            for (int i = 0; i < this.ArchiveSourceInfoConfigurations.Count; i++)
            {
                resultReturned = this.ArchiveSourceInfoConfigurations[i].Compare(IN_archiveConfiguration.ArchiveSourceInfoConfigurations[i], logger);
                result = (!result) ? false : resultReturned;
            }

            return result;
        }

    }
}
