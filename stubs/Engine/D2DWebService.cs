// Stand-in for the D2D backup engine's LOCAL WEB SERVICE, called in-process by the module:
// login against the admin account recorded at install, destination checks, settings and freeze.
using System;
using System.IO;
using System.Web.Services.Protocols;

namespace D2DEngine
{
    /// <summary>
    /// In-process stand-in for the engine's web service; its state lives in the install folder.
    /// </summary>
    public class D2DWebService
    {
        #region Constants

        /// <summary>File (in the install folder) holding the admin user and password, one a line.</summary>
        public const string AdminFileName = "Admin.dat";

        private const string SettingsFileName = "Settings.xml";
        private const string FrozenFileName = "Frozen.flag";

        #endregion Constants

        #region Fields

        private readonly string m_installFolder;

        #endregion Fields

        #region Constructor

        /// <summary>Creates the service for the engine installed in the given folder.</summary>
        public D2DWebService(string installFolder)
        {
            m_installFolder = installFolder;
        }

        #endregion Constructor

        #region Login & Destinations

        /// <summary>True when user and password match the admin account recorded at install.</summary>
        public bool Login(string user, string password)
        {
            string adminFile = GetPath(AdminFileName);
            if (!File.Exists(adminFile))
            {
                return false;
            }
            string[] lines = File.ReadAllLines(adminFile);
            return lines.Length >= 2 && lines[0] == user && lines[1] == password;
        }

        /// <summary>True when the folder exists; otherwise throws a SoapException.</summary>
        public bool ValidateDestination(string path, string domain, string user, string password)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                throw new SoapException(string.Format("Destination {0} is not reachable", path), SoapException.ServerFaultCode);
            }
            return true;
        }

        /// <summary>True when the cloud destination's fields are well formed.</summary>
        public bool TestCloudConnection(string user, string password, CloudDestination destination)
        {
            return destination != null
                && Uri.IsWellFormedUriString(destination.VendorUrl, UriKind.Absolute)
                && !string.IsNullOrEmpty(destination.AccessKeyId)
                && !string.IsNullOrEmpty(destination.SecretAccessKey)
                && !string.IsNullOrEmpty(destination.BucketName);
        }

        #endregion Login & Destinations

        #region Settings & Freeze

        /// <summary>The settings text last saved, or null when none.</summary>
        public string GetSettings()
        {
            string file = GetPath(SettingsFileName);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        /// <summary>Saves the settings text.</summary>
        public void SaveSettings(string settings)
        {
            File.WriteAllText(GetPath(SettingsFileName), settings ?? string.Empty);
        }

        /// <summary>True when the engine has been frozen.</summary>
        public bool IsFrozen()
        {
            return File.Exists(GetPath(FrozenFileName));
        }

        /// <summary>Freezes the engine.</summary>
        public void Freeze()
        {
            File.WriteAllText(GetPath(FrozenFileName), DateTime.Now.ToString("o"));
        }

        #endregion Settings & Freeze

        #region Helpers

        /// <summary>Full path of a file in the install folder.</summary>
        private string GetPath(string fileName)
        {
            return Path.Combine(m_installFolder ?? string.Empty, fileName);
        }

        #endregion Helpers
    }

    /// <summary>
    /// A cloud backup destination as passed to TestCloudConnection.
    /// </summary>
    public class CloudDestination
    {
        #region Properties

        public string VendorType { get; set; }
        public string VendorUrl { get; set; }
        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
        public string AccountName { get; set; }
        public string QueryId { get; set; }
        public string ReduceRedundancy { get; set; }
        public string BucketName { get; set; }
        public string BucketRegion { get; set; }
        public string UseProxy { get; set; }
        public string ProxyServer { get; set; }
        public string ProxyPort { get; set; }
        public string ProxyAuthentication { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }

        #endregion Properties
    }
}
