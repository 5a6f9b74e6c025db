namespace dradaria.agent.IntegratedBackupMaintenance
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using dradaria.agent.framework;

    /// <summary>
    /// Unpacks zips and keeps the branding (OEM.ZIP beside the module) on the engine.
    /// </summary>
    public class BrandingManager
    {
        private readonly AgentLog m_logger;

        public BrandingManager(AgentLog logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Extracts every entry of the zip into the folder, overwriting what stands there.
        /// </summary>
        public void UnCompressOEM(string zipFile, string folder)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.Combine(folder, entry.FullName.Replace('\\', '/'));
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
            if (m_logger.IsDebugEnabled) m_logger.DebugFormat("Unzipped {0} into {1}", zipFile, folder);
        }

        /// <summary>
        /// A copy this agent did not install is left alone. On 17 the branding is put into the
        /// engine's install folder once; 16 takes it from its setup.
        /// </summary>
        public void MaintainBranding(bool installedByAgent)
        {
            string action = IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyBranding.ToString();
            if (!installedByAgent)
            {
                if (m_logger.IsInfoEnabled) m_logger.Info("MaintainBranding: the engine was not installed by the agent, branding left alone.");
                return;
            }
            if (!IntegratedBackupClient.Instance.IsD2D17Version() || IntegratedBackupConfig.Instance.D2D17BrandingHasBeenApplied)
            {
                return;
            }
            try
            {
                string installFolder = IntegratedBackupMaintUtility.GetInstallFolder();
                UnCompressOEM(AppDomain.CurrentDomain.BaseDirectory + "OEM.ZIP", installFolder);
                IntegratedBackupConfig.Instance.D2D17BrandingHasBeenApplied = true;
                IntegratedBackupMaint.Instance.SetErrorMessage_Override(action, null);
                if (m_logger.IsInfoEnabled) m_logger.InfoFormat("MaintainBranding: branding applied to {0}", installFolder);
            }
            catch (Exception ex)
            {
                IntegratedBackupMaint.Instance.SetErrorMessage_Override(action, "Failed to apply branding: " + ex.Message);
            }
        }
    }
}
