namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// A file copy policy that also carries the deleteSource flag. SourcePath and ParsingHelper
    /// are inherited from Policy and keep their ProfileKey attributes.
    /// </summary>
    public class PolicyDeleteSources : Policy
    {
        public PolicyDeleteSources()
        {
            // The base constructor has already added sourcePath and rulesList.
            PopulateDeleteSourceSettings();
        }

        private String m_deleteSource;

        /// <summary>
        /// deleteSource
        /// </summary>
        private void PopulateDeleteSourceSettings()
        {
            policySettingsKeys.Add("deleteSource");
        }
        [ProfileKey("deleteSource")]
        public String DeleteSource
        {
            get { return m_deleteSource; }
            set { m_deleteSource = value; }
        }

        /// <summary>
        /// Compares the base Policy fields (which requires the same kind of policy), then
        /// DeleteSource.
        /// </summary>
        public override bool Compare(Policy IN_policy, AgentLog logger)
        {
            bool result = base.Compare(IN_policy, logger);
            if (!result && !(IN_policy is PolicyDeleteSources))
            {
                return false;
            }
            PolicyDeleteSources IN_policyDeleteSources = (PolicyDeleteSources)IN_policy;
            bool resultReturned = true;

            resultReturned = (this.DeleteSource == IN_policyDeleteSources.DeleteSource);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DeleteSource", this.DeleteSource, IN_policyDeleteSources.DeleteSource, logger);
            }

            return result;
        }

    }
}
