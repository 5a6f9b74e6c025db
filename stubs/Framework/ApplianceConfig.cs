// Stand-in for the device agent framework's appliance settings (ApplianceConfig.xml beside the agent's other config files).
namespace dradaria.agent.framework
{
    using System;
    using dradaria.agent.framework.Configuration;

    /// <summary>
    /// The agent's own settings that this module reads.
    /// </summary>
    [ConfigurationFile("ApplianceConfig.xml", "../config")]
    public class ApplianceConfig : ConfigurationFile
    {
        /// <summary>
        /// The agent's version. The default lies above 9.5.1.0, the lowest version the current
        /// code paths need.
        /// </summary>
        [ConfigurationItem]
        public string ApplianceVersion = "10.0.0.0";

        /// <summary>
        /// The folder holding the central server's side (its file catalog and what it was sent);
        /// relative to the agent's base directory unless rooted.
        /// </summary>
        [ConfigurationItem]
        public string CentralServerFolder = "server";

        /// <summary>
        /// Whether the server configured a maintenance window that allows rebooting.
        /// </summary>
        [ConfigurationItem]
        public bool RebootScheduleConfigured = true;

        private static readonly ApplianceConfig instance = new ApplianceConfig();

        private ApplianceConfig()
        {
            Load();
        }

        public static ApplianceConfig Instance => instance;

        public bool Is64Bit => Environment.Is64BitOperatingSystem;
    }
}
