namespace dradaria.agent.IntegratedBackupMaintenance
{
    using System;
    using System.IO;
    using System.Linq;
    using dradaria.agent.framework;

    /// <summary>
    /// Puts the downloaded licence file into the engine's install folder.
    /// </summary>
    public class LicenseManager
    {
        private readonly AgentLog m_logger;

        public LicenseManager(AgentLog logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// True when the licence was put in place. An identical licence already there gives status
        /// NOTREQUIRED and false; a failure sets the ApplyLicense error itself and gives false.
        /// </summary>
        public bool LicenseApply(string licenseFile, string version, IntegratedBackupDownloadValidator.LicenseType licenseType, out string status)
        {
            try
            {
                string installFolder = IntegratedBackupMaintUtility.GetInstallFolder();
                string target = Path.Combine(installFolder, Path.GetFileName(licenseFile.Replace('\\', '/')));
                bool identical = File.Exists(target) && File.ReadAllBytes(target).SequenceEqual(File.ReadAllBytes(licenseFile));
                if (!identical)
                {
                    File.Copy(licenseFile, target, true);
                }
                IntegratedBackupConfig.Instance.AppliedLicenseVersion = version;
                IntegratedBackupConfig.Instance.AppliedLicenseType = licenseType;
                IntegratedBackupConfig.Instance.Save();
                status = identical ? "NOTREQUIRED" : "APPLIED";
                if (m_logger.IsInfoEnabled) m_logger.InfoFormat("LicenseApply: {0} licence {1} {2} in {3}", licenseType, version, status, installFolder);
                return !identical;
            }
            catch (Exception ex)
            {
                status = "FAILED";
                IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyLicense.ToString(), "Failed to apply the licence: " + ex.Message);
                return false;
            }
        }
    }
}
