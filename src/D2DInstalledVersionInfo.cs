/*
 * Holds a product version and an update version, both starting at 0.0.0.
 */
namespace dradaria.agent.IntegratedBackupMaintenance
{
    using System;

    public class D2DInstalledVersionInfo
    {
        public Version ProductVersion = new Version(0, 0, 0);
        public Version UpdateVersion = new Version(0, 0, 0);
    }
}
