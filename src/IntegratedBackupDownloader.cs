namespace dradaria.agent.IntegratedBackupMaintenance
{
    using System;
    using System.Linq;
    using dradaria.agent.framework;
    using dradaria.agent.framework.Communication.DataStructures;
    using dradaria.agent.framework.rpc;

    /// <summary>
    /// The central server's file catalog (installer, update and licence entries), cached between
    /// re-reads.
    /// </summary>
    public class IntegratedBackupDownloader
    {
        private static readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(IntegratedBackupDownloader)));
        private static readonly IntegratedBackupDownloader instance = new IntegratedBackupDownloader();
        private FileDescription[] m_files = new FileDescription[0];

        /// <summary>
        /// The name the downloaded update is saved under.
        /// </summary>
        public readonly string UPDATE_INSTALLER = "D2DUpdate.exe";

        private IntegratedBackupDownloader()
        {
        }

        public static IntegratedBackupDownloader Instance => instance;

        /// <summary>
        /// Re-reads the catalog; when the server can't be read, the cached one stays.
        /// </summary>
        public void ReCacheGenericFileInfo()
        {
            try
            {
                m_files = ServerProxy.Instance.GetGenericFileInfo();
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("ReCacheGenericFileInfo failed: {0}", ex.Message);
            }
        }

        /// <summary>
        /// The entry of that file id for the platform (x64, x86, All, or the licence type for
        /// Config entries); null when none.
        /// </summary>
        public FileDescription GetD2DFD(string platform, IntegratedBackupClient.FileId fileId)
        {
            return m_files.FirstOrDefault(f => string.Equals(f.FileId, fileId.ToString(), StringComparison.OrdinalIgnoreCase)
                                            && string.Equals(f.Platform, platform, StringComparison.OrdinalIgnoreCase));
        }

        public Version GetInstallerSISVersion(bool is64)
        {
            return VersionOf(GetD2DFD(is64 ? "x64" : "x86", IntegratedBackupClient.FileId.Installer));
        }

        /// <summary>
        /// Null when the catalog offers no update.
        /// </summary>
        public Version GetPatchSISVersion()
        {
            return VersionOf(GetD2DFD("All", IntegratedBackupClient.FileId.Update));
        }

        /// <summary>
        /// The newest component version the catalog offers.
        /// </summary>
        public string GetInstalledComponentVersion()
        {
            return m_files.Where(f => !string.IsNullOrEmpty(f.ComponentVersion))
                          .OrderByDescending(f => new Version(f.ComponentVersion))
                          .Select(f => f.ComponentVersion)
                          .FirstOrDefault();
        }

        /// <summary>
        /// The component version of the entry of that file id whose version is the installed one.
        /// </summary>
        public string GetInstalledComponentVersion(Version installed, string fileId)
        {
            return m_files.Where(f => string.Equals(f.FileId, fileId, StringComparison.OrdinalIgnoreCase) && installed.Equals(VersionOf(f)))
                          .Select(f => f.ComponentVersion)
                          .FirstOrDefault();
        }

        private static Version VersionOf(FileDescription file)
        {
            return (file == null || string.IsNullOrEmpty(file.Version)) ? null : new Version(file.Version);
        }
    }
}
