namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// One file copy source: its policy and the rules of that policy, in the order received.
    /// </summary>
    public class ArchiveSourceInfoConfiguration : KeyBase
    {
        public ArchiveSourceInfoConfiguration()
        {
            m_policy = null;
            m_rules = new List<Rule>();
        }

        #region Class Variables

        private Policy m_policy;
        private List<Rule> m_rules;

        #endregion Class Variables

        #region External Properties

        public Policy Policy
        {
            get { return m_policy; }
        }

        public List<Rule> Rules
        {
            get { return m_rules; }
        }

        #endregion External Properties

        public void SetPolicy(Policy IN_policy)
        {
            m_policy = IN_policy;
        }

        public void AddRule(Rule IN_rule)
        {
            m_rules.Add(IN_rule);
        }

        /// <summary>
        /// Returns false for a null argument without logging anything. Otherwise compares the
        /// policy, then the rule count, then RuleType and Pattern of each rule in order. Rules in
        /// a different order count as different.
        /// </summary>
        public bool Compare(ArchiveSourceInfoConfiguration IN_archiveSourceInfoConfiguration, AgentLog logger)
        {
            if (IN_archiveSourceInfoConfiguration == null)
            {
                return false;
            }
            bool result = true;
            bool resultReturned = true;

            // Two missing policies are equal; one missing policy is a difference.
            if ((this.Policy == null) || (IN_archiveSourceInfoConfiguration.Policy == null))
            {
                resultReturned = (this.Policy == IN_archiveSourceInfoConfiguration.Policy);
                if ((!resultReturned) && (logger != null) && (logger.IsInfoEnabled)) logger.InfoFormat(" *** NOTE: Different value in profile. Policy is missing on one side.");
            }
            else
            {
                resultReturned = this.Policy.Compare(IN_archiveSourceInfoConfiguration.Policy, logger);
            }
            result = (!result) ? false : resultReturned;

            resultReturned = (this.Rules.Count == IN_archiveSourceInfoConfiguration.Rules.Count);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("RulesCount", this.Rules.Count.ToString(), IN_archiveSourceInfoConfiguration.Rules.Count.ToString(), logger);
                // Rules cannot be paired up when the counts differ.
                return result;
            }

            for (int i = 0; i < this.Rules.Count; i++)
            {
                Rule myRule = this.Rules[i];
                Rule theirRule = IN_archiveSourceInfoConfiguration.Rules[i];

                resultReturned = (myRule.RuleType == theirRule.RuleType);
                result = (!result) ? false : resultReturned;
                if (!resultReturned)
                {
                    LogMatchFailedError(String.Format("Rule[{0}].RuleType", i), myRule.RuleType, theirRule.RuleType, logger);
                }
                resultReturned = (myRule.Pattern == theirRule.Pattern);
                result = (!result) ? false : resultReturned;
                if (!resultReturned)
                {
                    LogMatchFailedError(String.Format("Rule[{0}].Pattern", i), myRule.Pattern, theirRule.Pattern, logger);
                }
            }

            return result;
        }

    }
}
