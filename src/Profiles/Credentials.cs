namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// Agent probe account sent with the profile. Used as the admin account when the profile
    /// does not bring its own credentials. Not part of the profile comparison.
    /// </summary>
    public class Credentials
    {
        /// <summary>
        /// Filled by PopulateProbeAccount. The list is not read anywhere in this class.
        /// </summary>
        private List<string> credentialsKeys;

        public Credentials()
        {
            credentialsKeys = new List<string>();

            PopulateProbeAccount();
        }

        private String m_agentProbeAccountUserName;
        private String m_agentProbeAccountPassword;

        /// <summary>
        /// probeAccountUserName
        /// probeAccountPassword
        /// </summary>
        private void PopulateProbeAccount()
        {
            credentialsKeys.Add("probeAccountUserName");
            credentialsKeys.Add("probeAccountPassword");
        }
        [ProfileKey("probeAccountUserName")]
        public String AgentProbeAccountUserName
        {
            get { return m_agentProbeAccountUserName; }
            set { m_agentProbeAccountUserName = value; }
        }
        [ProfileKey("probeAccountPassword")]
        public String AgentProbeAccountPassword
        {
            get { return m_agentProbeAccountPassword; }
            set { m_agentProbeAccountPassword = value; }
        }

    }
}
