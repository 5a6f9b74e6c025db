namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// One file copy policy: the source path and its rules list. The reader reads a policy with
    /// more attributes than policySettingsKeys.Count as a PolicyDeleteSources.
    /// </summary>
    public class Policy : KeyBase
    {
        /// <summary>
        /// Filled by PopulatePolicySettings; derived classes add their own keys. The reader uses
        /// its Count to choose between Policy and PolicyDeleteSources.
        /// </summary>
        public List<string> policySettingsKeys;

        public Policy()
        {
            policySettingsKeys = new List<string>();

            PopulatePolicySettings();
        }

        private String m_sourcePath;
        private String m_parsingHelper;

        /// <summary>
        /// sourcePath
        /// rulesList
        /// </summary>
        private void PopulatePolicySettings()
        {
            policySettingsKeys.Add("sourcePath");
            policySettingsKeys.Add("rulesList");
        }
        [ProfileKey("sourcePath")]
        public String SourcePath
        {
            get { return m_sourcePath; }
            set { m_sourcePath = value; }
        }

        /// <summary>
        /// The rules themselves are read into Rule objects by the reader. This key is not checked
        /// in Compare, so differences in it never make two policies unequal.
        /// </summary>
        [ProfileKey("rulesList")]
        public String ParsingHelper
        {
            get { return m_parsingHelper; }
            set { m_parsingHelper = value; }
        }

        /// <summary>
        /// Returns false for a null argument or a policy of the other kind (with or without
        /// deleteSource). Otherwise SourcePath is compared as text and a mismatch is logged.
        /// </summary>
        public virtual bool Compare(Policy IN_policy, AgentLog logger)
        {
            if (IN_policy == null || IN_policy.GetType() != this.GetType())
            {
                if ((IN_policy != null) && (logger != null) && (logger.IsInfoEnabled)) logger.InfoFormat(" *** NOTE: Different value in profile. Received policy for [{0}] differs in its deleteSource setting.", IN_policy.SourcePath);
                return false;
            }
            bool result = true;
            bool resultReturned = true;

            resultReturned = (this.SourcePath == IN_policy.SourcePath);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("SourcePath", this.SourcePath, IN_policy.SourcePath, logger);
            }

            return result;
        }

    }
}
