namespace dradaria.agent.IntegratedBackupMaintenance
{
    /// <summary>
    /// Contains constant keys that are used in the XML Files
    /// </summary>
    public class IntegratedBackupKeys
    {
        /// <summary>
        /// Used by all backup tools. The value of this key can be:
        /// true: means enabled, false: means disabled, frozen: means "managed" and cannot be changed by the user. 
        /// To enable or disable - this key must be set to either true/false.
        /// </summary>
        public const string BACKUP_MANAGER_STATUS = "BackupManager";

        /// <summary>
        /// Contains the keys for data that is needed to upgrade to a new version
        /// Typically, these are argument that need to be passed to the setup command to upgrade to a new version
        /// </summary>
        public const string BACKUP_MANAGER_UPGRADE = "BackupManagerUpgrade";

        /// <summary>
        /// Used by all backup tools. The value of this key can be:
        /// true: means enabled, false: means disabled, frozen: means "managed" and cannot be changed by the user. 
        /// To freeze - this key must be set to frozen.
        /// </summary>
        public const string BACKUP_MANAGER_FROZEN = "BackupManagerFrozen";

        /// <summary>
        /// Contains the string that indicates a key is enabled.
        /// </summary>
        public const string ENABLED_KEY = "true";

        /// <summary>
        /// Contains the string that indicates a key is disabled.
        /// </summary>
        public const string DISABLED_KEY = "false";

        /// <summary>
        /// Contains the string that indicates a key has been frozen.
        /// </summary>
        public const string FROZEN_KEY = "frozen";

        /// <summary>
        /// Contains the string that indicates a version of the given backup tool
        /// </summary>
        public const string VERSION_KEY = "Version";
    }
}
