namespace dradaria.agent.IntegratedBackupMaintenance
{
    using System;
    using dradaria.agent.framework.util;

    /// <summary>
    /// Reads what the engine's setup recorded in the registry.
    /// </summary>
    public static class IntegratedBackupMaintUtility
    {
        /// <summary>
        /// The InstallPath keys of 17 and 16, looked up in that order. Fixed here, because
        /// IntegratedBackupClient's getters call this method.
        /// </summary>
        private static readonly string[] InstallPathKeys =
        {
            @"SOFTWARE\CA\ARCserve Unified Data Protection\Engine\InstallPath",
            @"SOFTWARE\CA\CA ARCserve D2D\InstallPath"
        };

        /// <summary>
        /// The installed product version (three parts) and update version; 0.0.0 when absent.
        /// </summary>
        public static D2DInstalledVersionInfo GetVersionFromRegistry()
        {
            D2DInstalledVersionInfo info = new D2DInstalledVersionInfo();
            foreach (string key in InstallPathKeys)
            {
                string version = RegistryUtil.ReadRegKey64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, key, "Version");
                if (!string.IsNullOrEmpty(version))
                {
                    info.ProductVersion = new Version(version);
                    string update = RegistryUtil.ReadRegKey64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, key, "UpdateVersion");
                    if (!string.IsNullOrEmpty(update))
                    {
                        info.UpdateVersion = new Version(update);
                    }
                    break;
                }
            }
            return info;
        }

        /// <summary>
        /// The engine's install folder, as its setup recorded it for the managed family.
        /// </summary>
        public static string GetInstallFolder()
        {
            return RegistryUtil.ReadRegKey64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, IntegratedBackupClient.Instance.GetInstallPathRegistryLocation(), "Path");
        }
    }
}
