namespace dradaria.agent.IntegratedBackupMaintenance
{
    using System;
    using System.IO;
    using dradaria.agent.framework;
    using dradaria.agent.framework.Communication.DataStructures;

    /// <summary>
    /// Downloads the catalog's installer, update and licence files into the agent's download folder.
    /// </summary>
    public static class IntegratedBackupDownloadValidator
    {
        public enum LicenseType
        {
            Standard,
            Advanced,
            SBS,
            Workstation
        }

        public enum DownLoadStatus
        {
            NotRequired,
            SuccesfullyDownloaded,
            Failed
        }

        private static readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(IntegratedBackupDownloadValidator)));

        /// <summary>
        /// The download folder under the agent.
        /// </summary>
        public static string IntegratedBackupDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IntegratedBackup");

        /// <summary>
        /// Copies the installer entry for the platform; unzip is true when a zip came.
        /// </summary>
        public static DownLoadStatus DownLoadInstallerFiles(Version installedVersion, bool allowUpgrade, bool is64, out bool unzip)
        {
            FileDescription file = IntegratedBackupDownloader.Instance.GetD2DFD(is64 ? "x64" : "x86", IntegratedBackupClient.FileId.Installer);
            bool zip = file != null && file.ResourcePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
            DownLoadStatus status = Download(file, installedVersion, allowUpgrade, zip ? IntegratedBackupClient.InstallerZIPFileName : IntegratedBackupClient.InstallerFileName);
            unzip = zip && status == DownLoadStatus.SuccesfullyDownloaded;
            return status;
        }

        /// <summary>
        /// Copies the update entry, saved as UPDATE_INSTALLER.
        /// </summary>
        public static DownLoadStatus DownLoadPatchFile(Version installedUpdateVersion, bool allowUpgrade, bool is64, out bool unzip)
        {
            unzip = false;
            return Download(IntegratedBackupDownloader.Instance.GetD2DFD("All", IntegratedBackupClient.FileId.Update), installedUpdateVersion, allowUpgrade, IntegratedBackupDownloader.Instance.UPDATE_INSTALLER);
        }

        /// <summary>
        /// Downloads and unpacks the Config entry of the licence type, so that OLF\ca.olf stands in
        /// the download folder; NotRequired when that version and type are the applied ones.
        /// </summary>
        public static DownLoadStatus DownLoadLicenseFiles(LicenseType licenseType, out string version)
        {
            FileDescription file = IntegratedBackupDownloader.Instance.GetD2DFD(licenseType.ToString(), IntegratedBackupClient.FileId.Config);
            version = file?.Version;
            if (file != null && file.Version == IntegratedBackupConfig.Instance.AppliedLicenseVersion && licenseType == IntegratedBackupConfig.Instance.AppliedLicenseType)
            {
                return DownLoadStatus.NotRequired;
            }
            DownLoadStatus status = Download(file, null, true, IntegratedBackupClient.OLFCompresedFileName);
            if (status == DownLoadStatus.SuccesfullyDownloaded)
            {
                try
                {
                    new BrandingManager(Logger).UnCompressOEM(Path.Combine(IntegratedBackupDir, IntegratedBackupClient.OLFCompresedFileName), IntegratedBackupDir);
                }
                catch (Exception ex)
                {
                    if (Logger.IsErrorEnabled) Logger.ErrorFormat("Licence file unzip failed: {0}", ex.Message);
                    return DownLoadStatus.Failed;
                }
            }
            return status;
        }

        /// <summary>
        /// NotRequired when upgrades are off or the installed version is already the entry's.
        /// </summary>
        private static DownLoadStatus Download(FileDescription file, Version installedVersion, bool allowUpgrade, string saveAs)
        {
            if (file == null)
            {
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Download of {0} failed: the catalog has no entry for it.", saveAs);
                return DownLoadStatus.Failed;
            }
            if (!allowUpgrade || (installedVersion != null && installedVersion >= new Version(file.Version)))
            {
                return DownLoadStatus.NotRequired;
            }
            try
            {
                Directory.CreateDirectory(IntegratedBackupDir);
                File.Copy(file.ResourcePath, Path.Combine(IntegratedBackupDir, saveAs), true);
                if (Logger.IsInfoEnabled) Logger.InfoFormat("Downloaded {0} as {1}", file.ResourcePath, saveAs);
                return DownLoadStatus.SuccesfullyDownloaded;
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Download of {0} failed: {1}", file.ResourcePath, ex.Message);
                return DownLoadStatus.Failed;
            }
        }
    }
}
