namespace dradaria.agent.IntegratedBackupMaintenance
{
    using System;

    /// <summary>
    /// Download rules shared by the maintenance steps.
    /// </summary>
    public static class IntegratedBackupFileDownload
    {
        /// <summary>
        /// The lowest agent version whose code paths choose the engine family (the same minimum
        /// Validate_Download_Install uses).
        /// </summary>
        public static readonly Version versionApplianceMinimum = new Version("9.5.1.0");
    }
}
