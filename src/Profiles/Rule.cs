namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// One file copy rule of a policy: an "include" or "exclude" rule type and its pattern.
    /// Compared by ArchiveSourceInfoConfiguration.
    /// </summary>
    public class Rule
    {
        /// <summary>
        /// Filled by PopulateRule. The list is not read anywhere in this class.
        /// </summary>
        private List<string> ruleKeys;

        public Rule()
        {
            ruleKeys = new List<string>();

            PopulateRule();
        }

        private String m_ruleType;
        private String m_pattern;

        /// <summary>
        /// ruleType
        /// pattern
        /// </summary>
        private void PopulateRule()
        {
            ruleKeys.Add("ruleType");
            ruleKeys.Add("pattern");
        }
        /// <summary>
        /// "include" or "exclude", kept as the raw string.
        /// </summary>
        [ProfileKey("ruleType")]
        public String RuleType
        {
            get { return m_ruleType; }
            set { m_ruleType = value; }
        }
        [ProfileKey("pattern")]
        public String Pattern
        {
            get { return m_pattern; }
            set { m_pattern = value; }
        }

    }
}
