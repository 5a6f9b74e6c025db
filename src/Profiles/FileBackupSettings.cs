/*
 * Holds the file-copy section of a backup profile as string properties and compares two such
 * sections value by value. Each property carries a ProfileKey attribute naming its dotted profile
 * key. The constructor builds a separate list of those key names by calling four Populate methods,
 * so the list order is advanced, destination, file source, then schedule keys. Values are kept as
 * raw strings: nothing here parses, trims or validates them, so "true", "True" and null are three
 * different values. Compare reads the properties of both objects, logs each mismatch it finds, and
 * returns true only when every compared value matches exactly.
 */
namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// Compare calls LogMatchFailedError without qualification and it is not declared here, so it
    /// comes from the KeyBase side of the hierarchy; removing or changing that base breaks Compare.
    /// </summary>
    public class FileBackupSettings : KeyBase
    {
        /// <summary>
        /// After construction this holds 29 key names (4 advanced, 23 destination, 1 file source, 1
        /// schedule), with no duplicates, and each one equals the ProfileKey string of exactly one
        /// property in this class.
        /// </summary>
        private List<string> fileBackupSettingsKeys;

        /// <summary>
        /// Only the key list is filled here; every setting property starts as null until something
        /// assigns it.
        /// </summary>
        public FileBackupSettings()
        {
            fileBackupSettingsKeys = new List<string>();

            // The call order fixes the list order: the advanced keys become entries 0 to 3 and the
            // schedule key the last entry. Reordering these calls moves entries but does not
            // change which keys are present.
            PopulateAdvancedSettings();
            PopulateDestinationSettings();
            PopulateFileSources();
            PopulateScheduleSettings();
        }
        /// <summary>
        /// Backing field for FileCopyEnable. It stays null until assigned and holds the assigned
        /// string unchanged.
        /// </summary>
        private String m_fileCopyEnable;

        /// <summary>
        /// Profile.FileCopy.Enable
        /// </summary>
        private void PopulateFileSources()
        {
            // This entry and the attribute on FileCopyEnable are two separate literals with
            // nothing linking them, so a change to one must be copied to the other character for
            // character, including case.
            fileBackupSettingsKeys.Add("Profile.FileCopy.Enable");
        }
        [ProfileKey("Profile.FileCopy.Enable")]
        public String FileCopyEnable
        {
            get { return m_fileCopyEnable; }
            set { m_fileCopyEnable = value; }
        }

        /// <summary>
        /// Backing field for the one property whose key lies outside the Profile.FileCopy tree.
        /// </summary>
        private String m_parsingHelper;

        /// <summary>
        /// "policyList" is not added to fileBackupSettingsKeys and Compare never reads
        /// ParsingHelper, so two instances that differ only here compare as equal.
        /// </summary>
        [ProfileKey("policyList")]
        public String ParsingHelper
        {
            get { return m_parsingHelper; }
            set { m_parsingHelper = value; }
        }

        /// <summary>
        /// Backing fields for the 23 destination properties. The "Destinition" spelling appears
        /// both in the attribute strings and in the list entries, so any rename has to change both
        /// together.
        /// </summary>
        private String m_destinitionToCloud;
        private String m_destinitionLocalPath;
        private String m_destinitionUsername;
        private String m_destinitionPassword;
        private String m_destinitionCloudVendorType;
        private String m_destinitionCloudVendorUrl;
        private String m_destinitionCloudAccessKeyID;
        private String m_destinitionCloudSecretAccessKey;
        private String m_destinitionCloudAccountName;
        private String m_destinitionCloudQueryId;
        private String m_destinitionCloudReduceRedundancy;
        private String m_destinitionProxyUseProxy;
        private String m_destinitionProxyServer;
        private String m_destinitionProxyPort;
        private String m_destinitionProxyAuthentication;
        private String m_destinitionProxyUser;
        private String m_destinitionProxyPassword;
        private String m_destinitionCloudBucketSettingsName;
        private String m_destinitionCloudBucketSettingsRegion;
        private String m_destinitionRetentionTimeDays;
        private String m_destinitionRetentionTimeMonths;
        private String m_destinitionRetentionTimeYears;
        private String m_destinitionFileVersions;

        /// <summary>
        /// Profile.FileCopy.Destinition.*
        /// </summary>
        private void PopulateDestinationSettings()
        {
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.ToCloud");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.LocalPath");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Username");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Password");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Cloud.vendorType");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Cloud.vendorUrl");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Cloud.accessKeyID");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Cloud.secretAccessKey");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Cloud.accountName");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Cloud.queryId");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Cloud.reduceRedundancy");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Proxy.UseProxy");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Proxy.Server");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Proxy.Port");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Proxy.Authentication");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Proxy.User");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Proxy.Password");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Cloud.bucketSettings.name");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.Cloud.bucketSettings.region");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.RetentionTime.days");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.RetentionTime.months");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.RetentionTime.years");
            //destination
            fileBackupSettingsKeys.Add("Profile.FileCopy.Destinition.fileVersions");
        }
        /// <summary>
        /// Like every destination property, this holds the raw string and is checked in Compare
        /// with exact, case-sensitive string equality.
        /// </summary>
        [ProfileKey("Profile.FileCopy.Destinition.ToCloud")]
        public String DestinitionToCloud
        {
            get { return m_destinitionToCloud; }
            set { m_destinitionToCloud = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.LocalPath")]
        public String DestinitionLocalPath
        {
            get { return m_destinitionLocalPath; }
            set { m_destinitionLocalPath = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.Username")]
        public String DestinitionUsername
        {
            get { return m_destinitionUsername; }
            set { m_destinitionUsername = value; }
        }
        /// <summary>
        /// A difference in this value is reported in Compare only by a fixed note that omits both
        /// values.
        /// </summary>
        [ProfileKey("Profile.FileCopy.Destinition.Password")]
        public String DestinitionPassword
        {
            get { return m_destinitionPassword; }
            set { m_destinitionPassword = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.Cloud.vendorType")]
        public String DestinitionCloudVendorType
        {
            get { return m_destinitionCloudVendorType; }
            set { m_destinitionCloudVendorType = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.Cloud.vendorUrl")]
        public String DestinitionCloudVendorUrl
        {
            get { return m_destinitionCloudVendorUrl; }
            set { m_destinitionCloudVendorUrl = value; }
        }
        /// <summary>
        /// Compare treats this value like a secret: a mismatch fails the comparison but is logged
        /// without either value.
        /// </summary>
        [ProfileKey("Profile.FileCopy.Destinition.Cloud.accessKeyID")]
        public String DestinitionCloudAccessKeyID
        {
            get { return m_destinitionCloudAccessKeyID; }
            set { m_destinitionCloudAccessKeyID = value; }
        }
        /// <summary>
        /// Handled in Compare like the access key ID: a mismatch is noted without values and still
        /// makes the result false.
        /// </summary>
        [ProfileKey("Profile.FileCopy.Destinition.Cloud.secretAccessKey")]
        public String DestinitionCloudSecretAccessKey
        {
            get { return m_destinitionCloudSecretAccessKey; }
            set { m_destinitionCloudSecretAccessKey = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.Cloud.accountName")]
        public String DestinitionCloudAccountName
        {
            get { return m_destinitionCloudAccountName; }
            set { m_destinitionCloudAccountName = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.Cloud.queryId")]
        public String DestinitionCloudQueryId
        {
            get { return m_destinitionCloudQueryId; }
            set { m_destinitionCloudQueryId = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.Cloud.reduceRedundancy")]
        public String DestinitionCloudReduceRedundancy
        {
            get { return m_destinitionCloudReduceRedundancy; }
            set { m_destinitionCloudReduceRedundancy = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.Proxy.UseProxy")]
        public String DestinitionProxyUseProxy
        {
            get { return m_destinitionProxyUseProxy; }
            set { m_destinitionProxyUseProxy = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.Proxy.Server")]
        public String DestinitionProxyServer
        {
            get { return m_destinitionProxyServer; }
            set { m_destinitionProxyServer = value; }
        }
        /// <summary>
        /// The port is kept as text, so Compare sees "080" and "80" as different even though they
        /// are the same number.
        /// </summary>
        [ProfileKey("Profile.FileCopy.Destinition.Proxy.Port")]
        public String DestinitionProxyPort
        {
            get { return m_destinitionProxyPort; }
            set { m_destinitionProxyPort = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.Proxy.Authentication")]
        public String DestinitionProxyAuthentication
        {
            get { return m_destinitionProxyAuthentication; }
            set { m_destinitionProxyAuthentication = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.Proxy.User")]
        public String DestinitionProxyUser
        {
            get { return m_destinitionProxyUser; }
            set { m_destinitionProxyUser = value; }
        }
        /// <summary>
        /// Compare logs a mismatch here only through a fixed note and never writes the password
        /// values.
        /// </summary>
        [ProfileKey("Profile.FileCopy.Destinition.Proxy.Password")]
        public String DestinitionProxyPassword
        {
            get { return m_destinitionProxyPassword; }
            set { m_destinitionProxyPassword = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.Cloud.bucketSettings.name")]
        public String DestinitionCloudBucketSettingsName
        {
            get { return m_destinitionCloudBucketSettingsName; }
            set { m_destinitionCloudBucketSettingsName = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.Cloud.bucketSettings.region")]
        public String DestinitionCloudBucketSettingsRegion
        {
            get { return m_destinitionCloudBucketSettingsRegion; }
            set { m_destinitionCloudBucketSettingsRegion = value; }
        }
        /// <summary>
        /// Days, months and years are three independent strings, and nothing converts between them,
        /// so a retention of 12 months and one of 1 year compare as different.
        /// </summary>
        [ProfileKey("Profile.FileCopy.Destinition.RetentionTime.days")]
        public String DestinitionRetentionTimeDays
        {
            get { return m_destinitionRetentionTimeDays; }
            set { m_destinitionRetentionTimeDays = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.RetentionTime.months")]
        public String DestinitionRetentionTimeMonths
        {
            get { return m_destinitionRetentionTimeMonths; }
            set { m_destinitionRetentionTimeMonths = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.RetentionTime.years")]
        public String DestinitionRetentionTimeYears
        {
            get { return m_destinitionRetentionTimeYears; }
            set { m_destinitionRetentionTimeYears = value; }
        }
        [ProfileKey("Profile.FileCopy.Destinition.fileVersions")]
        public String DestinitionFileVersions
        {
            get { return m_destinitionFileVersions; }
            set { m_destinitionFileVersions = value; }
        }
        /// <summary>
        /// Backing field for the schedule's enabled flag. The schedule's runAfter key is added by
        /// PopulateAdvancedSettings, not by the method below.
        /// </summary>
        private String m_scheduleEnabled;

        /// <summary>
        /// Profile.FileCopy.Schedule.enabled
        /// </summary>
        private void PopulateScheduleSettings()
        {
            // This is the only key this method adds, so it ends up as the last entry in
            // fileBackupSettingsKeys.
            fileBackupSettingsKeys.Add("Profile.FileCopy.Schedule.enabled");
        }
        [ProfileKey("Profile.FileCopy.Schedule.enabled")]
        public String ScheduleEnabled
        {
            get { return m_scheduleEnabled; }
            set { m_scheduleEnabled = value; }
        }

        /// <summary>
        /// Backing fields for the four keys that PopulateAdvancedSettings adds. The first of them
        /// belongs to the Schedule branch of the key path even though it is grouped here.
        /// </summary>
        private String m_FileCopyScheduleRunAfter;
        private String m_compressionLevel;
        private String m_encryptionEnabled;
        private String m_encryptionPassword;

        /// <summary>
        /// Profile.FileCopy.Schedule.runAfter
        /// Profile.FileCopy.Compression.Level
        /// Profile.FileCopy.Encryption.enabled
        /// Profile.FileCopy.Encryption.password
        /// </summary>
        private void PopulateAdvancedSettings()
        {
            // The constructor calls this method first, so these four keys are the first four
            // entries of the list, in this order.
            fileBackupSettingsKeys.Add("Profile.FileCopy.Schedule.runAfter");
            fileBackupSettingsKeys.Add("Profile.FileCopy.Compression.Level");
            fileBackupSettingsKeys.Add("Profile.FileCopy.Encryption.enabled");
            fileBackupSettingsKeys.Add("Profile.FileCopy.Encryption.password");
        }
        [ProfileKey("Profile.FileCopy.Schedule.runAfter")]
        public String FileCopyScheduleRunAfter
        {
            get { return m_FileCopyScheduleRunAfter; }
            set { m_FileCopyScheduleRunAfter = value; }
        }
        [ProfileKey("Profile.FileCopy.Compression.Level")]
        public String CompressionLevel
        {
            get { return m_compressionLevel; }
            set { m_compressionLevel = value; }
        }
        [ProfileKey("Profile.FileCopy.Encryption.enabled")]
        public String EncryptionEnabled
        {
            get { return m_encryptionEnabled; }
            set { m_encryptionEnabled = value; }
        }
        /// <summary>
        /// A difference here is reported in Compare only by a fixed note that omits both values.
        /// </summary>
        [ProfileKey("Profile.FileCopy.Encryption.password")]
        public String EncryptionPassword
        {
            get { return m_encryptionPassword; }
            set { m_encryptionPassword = value; }
        }

        /// <summary>
        /// Walks 29 of the 30 properties in a fixed order and compares each pair with C# string ==,
        /// which is ordinal and case-sensitive and treats null as equal only to null. It does not
        /// stop at the first mismatch, so one call logs every difference, in the order of the
        /// checks below. The logger is passed through unchecked to LogMatchFailedError and is
        /// checked for null only on the secret-field notes.
        /// </summary>
        public bool Compare(FileBackupSettings IN_fileBackupSettings, AgentLog logger)
        {
            // A null argument returns false at once and logs nothing.
            if (IN_fileBackupSettings == null)
            {
                return false;
            }
            // result is the running verdict and can only change from true to false; resultReturned
            // holds the outcome for the current field only.
            bool result = true;
            // This starting value is never read, because the first comparison below overwrites it.
            bool resultReturned = true;

            resultReturned = (this.CompressionLevel == IN_fileBackupSettings.CompressionLevel);
            // Once result is false it stays false: if CompressionLevel differs, result becomes
            // false here, and a later matching field leaves it false because the ternary returns
            // false whenever result is already false. This is the same as result = result &&
            // resultReturned.
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                // The arguments are the field label, this instance's value, the other instance's
                // value and the logger, in that order.
                LogMatchFailedError("CompressionLevel", this.CompressionLevel, IN_fileBackupSettings.CompressionLevel, logger);
            }
            resultReturned = (this.FileCopyScheduleRunAfter == IN_fileBackupSettings.FileCopyScheduleRunAfter);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("FileCopyScheduleRunAfter", this.FileCopyScheduleRunAfter, IN_fileBackupSettings.FileCopyScheduleRunAfter, logger);
            }
            resultReturned = (this.FileCopyEnable == IN_fileBackupSettings.FileCopyEnable);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("FileCopyEnable", this.FileCopyEnable, IN_fileBackupSettings.FileCopyEnable, logger);
            }
            // The access key ID takes the secret path: no LogMatchFailedError call, so neither
            // value reaches the log.
            resultReturned = (this.DestinitionCloudAccessKeyID == IN_fileBackupSettings.DestinitionCloudAccessKeyID);
            result = (!result) ? false : resultReturned;
            // The note is written only when the logger exists and info logging is on, but the
            // mismatch has already made result false on the line above.
            if ((!resultReturned) && (logger != null) && (logger.IsInfoEnabled)) logger.InfoFormat(" *** NOTE: Different value in profile Destination Cloud Access Key ID is different.");
            resultReturned = (this.DestinitionProxyAuthentication == IN_fileBackupSettings.DestinitionProxyAuthentication);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionProxyAuthentication", this.DestinitionProxyAuthentication, IN_fileBackupSettings.DestinitionProxyAuthentication, logger);
            }
            resultReturned = (this.DestinitionCloudAccountName == IN_fileBackupSettings.DestinitionCloudAccountName);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionCloudAccountName", this.DestinitionCloudAccountName, IN_fileBackupSettings.DestinitionCloudAccountName, logger);
            }
            resultReturned = (this.DestinitionCloudReduceRedundancy == IN_fileBackupSettings.DestinitionCloudReduceRedundancy);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionCloudReduceRedundancy", this.DestinitionCloudReduceRedundancy, IN_fileBackupSettings.DestinitionCloudReduceRedundancy, logger);
            }
            resultReturned = (this.DestinitionUsername == IN_fileBackupSettings.DestinitionUsername);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionUsername", this.DestinitionUsername, IN_fileBackupSettings.DestinitionUsername, logger);
            }
            resultReturned = (this.DestinitionCloudQueryId == IN_fileBackupSettings.DestinitionCloudQueryId);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionCloudQueryId", this.DestinitionCloudQueryId, IN_fileBackupSettings.DestinitionCloudQueryId, logger);
            }
            resultReturned = (this.DestinitionCloudVendorType == IN_fileBackupSettings.DestinitionCloudVendorType);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionCloudVendorType", this.DestinitionCloudVendorType, IN_fileBackupSettings.DestinitionCloudVendorType, logger);
            }
            // The destination password follows the same secret pattern: the result fails on a
            // mismatch and the values are not logged.
            resultReturned = (this.DestinitionPassword == IN_fileBackupSettings.DestinitionPassword);
            result = (!result) ? false : resultReturned;
            if ((!resultReturned) && (logger != null) && (logger.IsInfoEnabled)) logger.InfoFormat(" *** NOTE: Different value in profile. Destination Proxy Password are different");
            resultReturned = (this.DestinitionCloudBucketSettingsName == IN_fileBackupSettings.DestinitionCloudBucketSettingsName);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionCloudBucketSettingsName", this.DestinitionCloudBucketSettingsName, IN_fileBackupSettings.DestinitionCloudBucketSettingsName, logger);
            }
            resultReturned = (this.DestinitionCloudBucketSettingsRegion == IN_fileBackupSettings.DestinitionCloudBucketSettingsRegion);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionCloudBucketSettingsRegion", this.DestinitionCloudBucketSettingsRegion, IN_fileBackupSettings.DestinitionCloudBucketSettingsRegion, logger);
            }
            // The secret access key is compared like the other secrets, with only a fixed note on
            // mismatch.
            resultReturned = (this.DestinitionCloudSecretAccessKey == IN_fileBackupSettings.DestinitionCloudSecretAccessKey);
            result = (!result) ? false : resultReturned;
            if ((!resultReturned) && (logger != null) && (logger.IsInfoEnabled)) logger.InfoFormat(" *** NOTE: Different value in profile Destination Cloud Secret Access Key is different.");
            resultReturned = (this.DestinitionCloudVendorUrl == IN_fileBackupSettings.DestinitionCloudVendorUrl);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionCloudVendorUrl", this.DestinitionCloudVendorUrl, IN_fileBackupSettings.DestinitionCloudVendorUrl, logger);
            }
            resultReturned = (this.DestinitionFileVersions == IN_fileBackupSettings.DestinitionFileVersions);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionFileVersions", this.DestinitionFileVersions, IN_fileBackupSettings.DestinitionFileVersions, logger);
            }
            resultReturned = (this.DestinitionLocalPath == IN_fileBackupSettings.DestinitionLocalPath);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionLocalPath", this.DestinitionLocalPath, IN_fileBackupSettings.DestinitionLocalPath, logger);
            }
            // The proxy password also uses the value-free note rather than LogMatchFailedError.
            resultReturned = (this.DestinitionProxyPassword == IN_fileBackupSettings.DestinitionProxyPassword);
            result = (!result) ? false : resultReturned;
            if ((!resultReturned) && (logger != null) && (logger.IsInfoEnabled)) logger.InfoFormat(" *** NOTE: Different value in profile. Destination Proxy Password are different");
            resultReturned = (this.DestinitionProxyPort == IN_fileBackupSettings.DestinitionProxyPort);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionProxyPort", this.DestinitionProxyPort, IN_fileBackupSettings.DestinitionProxyPort, logger);
            }
            resultReturned = (this.DestinitionProxyServer == IN_fileBackupSettings.DestinitionProxyServer);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionProxyServer", this.DestinitionProxyServer, IN_fileBackupSettings.DestinitionProxyServer, logger);
            }
            resultReturned = (this.DestinitionProxyUseProxy == IN_fileBackupSettings.DestinitionProxyUseProxy);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionProxyUseProxy", this.DestinitionProxyUseProxy, IN_fileBackupSettings.DestinitionProxyUseProxy, logger);
            }
            resultReturned = (this.DestinitionProxyUser == IN_fileBackupSettings.DestinitionProxyUser);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionProxyUser", this.DestinitionProxyUser, IN_fileBackupSettings.DestinitionProxyUser, logger);
            }
            resultReturned = (this.DestinitionRetentionTimeDays == IN_fileBackupSettings.DestinitionRetentionTimeDays);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionRetentionTimeDays", this.DestinitionRetentionTimeDays, IN_fileBackupSettings.DestinitionRetentionTimeDays, logger);
            }
            resultReturned = (this.DestinitionRetentionTimeMonths == IN_fileBackupSettings.DestinitionRetentionTimeMonths);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionRetentionTimeMonths", this.DestinitionRetentionTimeMonths, IN_fileBackupSettings.DestinitionRetentionTimeMonths, logger);
            }
            resultReturned = (this.DestinitionRetentionTimeYears == IN_fileBackupSettings.DestinitionRetentionTimeYears);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinitionRetentionTimeYears", this.DestinitionRetentionTimeYears, IN_fileBackupSettings.DestinitionRetentionTimeYears, logger);
            }
            // DestinitionToCloud is checked after the proxy and retention fields, so its mismatch
            // line appears late in the log.
            resultReturned = (this.DestinitionToCloud == IN_fileBackupSettings.DestinitionToCloud);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                // The label passed here is spelled "DestinationToCloud", unlike the property name,
                // so search the logs for that spelling.
                LogMatchFailedError("DestinationToCloud", this.DestinitionToCloud, IN_fileBackupSettings.DestinitionToCloud, logger);
            }
            resultReturned = (this.EncryptionEnabled == IN_fileBackupSettings.EncryptionEnabled);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("EncryptionEnabled", this.EncryptionEnabled, IN_fileBackupSettings.EncryptionEnabled, logger);
            }
            // The encryption password is the last secret checked; as with the others, only the
            // note is logged and result still turns false.
            resultReturned = (this.EncryptionPassword == IN_fileBackupSettings.EncryptionPassword);
            result = (!result) ? false : resultReturned;
            if ((!resultReturned) && (logger != null) && (logger.IsInfoEnabled)) logger.InfoFormat(" *** NOTE: Different value in profile. Encryption Password is different. ");
            // ScheduleEnabled is the final check, so its mismatch line is the last one this method
            // writes.
            resultReturned = (this.ScheduleEnabled == IN_fileBackupSettings.ScheduleEnabled);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("ScheduleEnabled", this.ScheduleEnabled, IN_fileBackupSettings.ScheduleEnabled, logger);
            }
            // True only when all 29 compared properties matched exactly; ParsingHelper never
            // affects this result.
            return result;
        }

    }
}
