/*
 * Turns a profile into an engine configuration object and talks to the engine's local web service
 * with it. CreateD2DProfile and CreateD2DProfile17 map the profile through Map and keep the result
 * in a field, which the matching getter hands out. The nested manager builds a new D2DWebService
 * on the install folder for most calls, serializes the config to XML and compares or saves that
 * text. validateDestinationParam reuses the one connection kept by initializeD2DConnection, so
 * that call must succeed first.
 */
namespace dradaria.agent.IntegratedBackupMaintenance
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using D2DEngine;
    using dradaria.agent.framework;
    using dradaria.agent.IntegratedBackupD2DClient;
    using dradaria.agent.IntegratedBackupD2D17Client;
    using dradaria.agent.IntegratedBackupMaintenance.Profiles;

    /// <summary>
    /// Builds the engine's configuration from a profile, and talks to the engine's local web
    /// service. The 17 family's types derive from the ones nested here.
    /// </summary>
    public class IntegratedBackupD2DClient
    {
        /// <summary>
        /// Set only by CreateD2DProfile; each call replaces it with a newly mapped object, and the
        /// getter returns null until the first call.
        /// </summary>
        private IntegratedBackupD2DConfig m_config;
        /// <summary>
        /// Set only by CreateD2DProfile17 and independent of m_config, so creating one family's
        /// config leaves the other's untouched.
        /// </summary>
        private IntegratedBackupD2D17Config m_config17;

        #region Profile
        public void CreateD2DProfile(Profile profile)
        {
            m_config = Map(new IntegratedBackupD2DConfig(), profile);
        }

        public void CreateD2DProfile17(Profile profile)
        {
            m_config17 = Map(new IntegratedBackupD2D17Config(), profile);
        }

        public I_IntegratedBackupD2DConfig getIntegratedBackupD2DConfig()
        {
            return m_config;
        }

        public I_IntegratedBackupD2D17Config getIntegratedBackupD2DConfig17()
        {
            return m_config17;
        }

        /// <summary>
        /// Every value of the profile goes into the config, so any profile change changes what the
        /// engine compares.
        /// </summary>
        private static T Map<T>(T config, Profile profile) where T : IntegratedBackupD2DConfig
        {
            // Precondition: MachineBackupSettings, FileBackupSettings and RecoveryPointStorage
            // must be non-null, because their members are read without checks and a missing
            // section throws NullReferenceException.
            MachineBackupSettings machine = profile.MachineBackupSettings;
            // Most values are copied as the profile's strings unchanged; only
            // UseProfileDestination is turned into a bool through IsTrue.
            config.BackupConfig = new D2DBackupConfig
            {
                Sources = machine.Sources,
                BackupVolumesFullMachine = machine.BackupVolumesFullMachine,
                UseInstallDate = machine.UseInstallDate,
                BackupStartDate = machine.BackupStartDate,
                UseProfileCredentials = machine.UseProfileCredentials,
                AdminUserName = machine.AdminUserName,
                AdminPassword = machine.AdminPassword,
                UseProfileDestination = IsTrue(machine.UseProfileDestination),
                Destination = machine.Destination,
                UserName = machine.DestinationUserName,
                Password = machine.DestinationPassword
            };

            // The archive destination is one flag read twice: ArchiveToDrive is the negation of
            // ArchiveToCloud, so exactly one is true. A DestinitionToCloud of "TRUE" picks cloud,
            // while null, "yes" or "1" pick drive.
            FileBackupSettings files = profile.FileBackupSettings;
            // With no ArchiveConfiguration the ?? gives an empty source array. Otherwise each
            // source becomes one entry whose DeleteSource is set only when its policy is a
            // PolicyDeleteSources, and whose filters come one per rule. The cloud destination is
            // copied field by field from the file settings.
            config.ArchiveConfig = new D2DArchiveConfig
            {
                ArchiveAfterBackup = IsTrue(files.FileCopyEnable),
                ArchiveToCloud = IsTrue(files.DestinitionToCloud),
                ArchiveToDrive = !IsTrue(files.DestinitionToCloud),
                ArchiveToDrivePath = files.DestinitionLocalPath,
                ArchiveDestinationUserName = files.DestinitionUsername,
                ArchiveDestinationPassword = files.DestinitionPassword,
                RunAfter = files.FileCopyScheduleRunAfter,
                ScheduleEnabled = files.ScheduleEnabled,
                CompressionLevel = files.CompressionLevel,
                EncryptionEnabled = files.EncryptionEnabled,
                EncryptionPassword = files.EncryptionPassword,
                RetentionDays = files.DestinitionRetentionTimeDays,
                RetentionMonths = files.DestinitionRetentionTimeMonths,
                RetentionYears = files.DestinitionRetentionTimeYears,
                FileVersions = files.DestinitionFileVersions,
                ArchiveSourceConfigs = (profile.ArchiveConfiguration?.ArchiveSourceInfoConfigurations.Select(source => new D2DArchiveSourceConfig
                {
                    SourcePath = source.Policy?.SourcePath,
                    DeleteSource = (source.Policy as PolicyDeleteSources)?.DeleteSource,
                    ArchiveSrcFiltersConfig = source.Rules.Select(rule => new D2DArchiveFilterConfig { FilterType = rule.RuleType, Pattern = rule.Pattern }).ToArray()
                }) ?? Enumerable.Empty<D2DArchiveSourceConfig>()).ToArray(),
                CloudConfig = new IntegratedBackupD2DCloudConfig
                {
                    ArchiveCloudDest = new CloudDestination
                    {
                        VendorType = files.DestinitionCloudVendorType,
                        VendorUrl = files.DestinitionCloudVendorUrl,
                        AccessKeyId = files.DestinitionCloudAccessKeyID,
                        SecretAccessKey = files.DestinitionCloudSecretAccessKey,
                        AccountName = files.DestinitionCloudAccountName,
                        QueryId = files.DestinitionCloudQueryId,
                        ReduceRedundancy = files.DestinitionCloudReduceRedundancy,
                        BucketName = files.DestinitionCloudBucketSettingsName,
                        BucketRegion = files.DestinitionCloudBucketSettingsRegion,
                        UseProxy = files.DestinitionProxyUseProxy,
                        ProxyServer = files.DestinitionProxyServer,
                        ProxyPort = files.DestinitionProxyPort,
                        ProxyAuthentication = files.DestinitionProxyAuthentication,
                        ProxyUser = files.DestinitionProxyUser,
                        ProxyPassword = files.DestinitionProxyPassword
                    }
                }
            };

            // Enabled goes through IsTrue, so only a case-insensitive "true" turns the export
            // schedule on.
            RecoveryPointStorage export = profile.RecoveryPointStorage;
            config.ScheduledExportConfig = new D2DScheduledExportConfig
            {
                EnableExportSchedule = IsTrue(export.Enabled),
                Destination = export.Destination,
                DestinationUserName = export.UserName,
                DestinationPassword = export.Password
            };
            // Preferences may be null, and then TrayMonitorNotification is left null.
            config.TrayMonitorNotification = profile.Preferences?.TrayMonitorNotification;
            // Returns the object passed in, so the caller gets its concrete type back, for example
            // IntegratedBackupD2D17Config from CreateD2DProfile17.
            return config;
        }

        /// <summary>
        /// Ordinal, case-insensitive comparison with "true": "True" and "TRUE" give true; null,
        /// empty, "1" and "yes" give false.
        /// </summary>
        private static bool IsTrue(string value)
        {
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Config
        /// <summary>
        /// The engine's configuration for the 16 family.
        /// </summary>
        public class IntegratedBackupD2DConfig : I_IntegratedBackupD2DConfig
        {
            /// <summary>
            /// The sections start as new objects, so a config not built by Map still has non-null
            /// sections for serialization.
            /// </summary>
            public D2DBackupConfig BackupConfig = new D2DBackupConfig();
            public D2DArchiveConfig ArchiveConfig = new D2DArchiveConfig();
            public D2DScheduledExportConfig ScheduledExportConfig = new D2DScheduledExportConfig();
            public string TrayMonitorNotification;
        }

        /// <summary>
        /// XmlSerializer writes these public fields as elements in declaration order. Renaming or
        /// reordering one changes the text that validateConfig compares, so an engine holding the
        /// old text compares unequal.
        /// </summary>
        public class D2DBackupConfig
        {
            public string Sources;
            public string BackupVolumesFullMachine;
            public string UseInstallDate;
            public string BackupStartDate;
            public string UseProfileCredentials;
            public string AdminUserName;
            public string AdminPassword;
            /// <summary>
            /// The only bool in this section; the other fields keep the profile's strings as given.
            /// </summary>
            public bool UseProfileDestination;
            public string Destination;
            public string UserName;
            public string Password;
        }

        /// <summary>
        /// Map sets ArchiveToDrive and ArchiveToCloud as opposites.
        /// </summary>
        public class D2DArchiveConfig
        {
            public bool ArchiveAfterBackup;
            public bool ArchiveToDrive;
            public bool ArchiveToCloud;
            public string ArchiveToDrivePath;
            public string ArchiveDestinationUserName;
            public string ArchiveDestinationPassword;
            public string RunAfter;
            public string ScheduleEnabled;
            public string CompressionLevel;
            public string EncryptionEnabled;
            public string EncryptionPassword;
            public string RetentionDays;
            public string RetentionMonths;
            public string RetentionYears;
            public string FileVersions;
            /// <summary>
            /// Defaults to an empty array, and Map also assigns an empty array when the profile has
            /// no archive configuration.
            /// </summary>
            public D2DArchiveSourceConfig[] ArchiveSourceConfigs = new D2DArchiveSourceConfig[0];
            public IntegratedBackupD2DCloudConfig CloudConfig = new IntegratedBackupD2DCloudConfig();
        }

        /// <summary>
        /// One file copy policy: its source and its include/exclude rules.
        /// </summary>
        public class D2DArchiveSourceConfig
        {
            public string SourcePath;
            public string DeleteSource;
            /// <summary>
            /// Empty by default; Map fills it with one filter per rule of the source.
            /// </summary>
            public D2DArchiveFilterConfig[] ArchiveSrcFiltersConfig = new D2DArchiveFilterConfig[0];
        }

        /// <summary>
        /// One rule of a source: FilterType comes from the rule's RuleType and Pattern from its
        /// pattern, both kept as strings.
        /// </summary>
        public class D2DArchiveFilterConfig
        {
            public string FilterType;
            public string Pattern;
        }

        /// <summary>
        /// The "Copy Recovery Point" export.
        /// </summary>
        public class D2DScheduledExportConfig
        {
            /// <summary>
            /// Set by Map from the export's Enabled text through IsTrue.
            /// </summary>
            public bool EnableExportSchedule;
            public string Destination;
            public string DestinationUserName;
            public string DestinationPassword;
        }

        /// <summary>
        /// The 16 family's cloud destination has the 17 family's shape.
        /// </summary>
        public class IntegratedBackupD2DCloudConfig : IntegratedBackupD2D17CloudConfig
        {
        }
        #endregion

        #region Manager
        /// <summary>
        /// The engine's client: each call goes to the local web service of the engine installed
        /// for the managed family.
        /// </summary>
        public class IntegratedBackupD2DManager
        {
            /// <summary>
            /// Protected, so derived managers such as IntegratedBackupD2D17Manager can use the
            /// logger.
            /// </summary>
            protected readonly AgentLog m_logger;
            /// <summary>
            /// Kept by initializeD2DConnection: the logged-in service on success and null on
            /// failure, so a failed login drops an earlier connection. Only
            /// validateDestinationParam reads it.
            /// </summary>
            private D2DWebService m_connection;

            public IntegratedBackupD2DManager(AgentLog logger)
            {
                m_logger = logger;
            }

            /// <summary>
            /// Returns a new service object on each call, pointed at the current install folder.
            /// Login state is therefore not shared between methods that call this.
            /// </summary>
            private static D2DWebService Engine()
            {
                return new D2DWebService(IntegratedBackupMaintUtility.GetInstallFolder());
            }

            /// <summary>
            /// Logs in; the destination checks go through this connection.
            /// </summary>
            public bool initializeD2DConnection(string user, string password)
            {
                D2DWebService engine = Engine();
                // A refused login stores null rather than keeping the service that failed to log
                // in.
                m_connection = engine.Login(user, password) ? engine : null;
                if (m_logger.IsInfoEnabled) m_logger.InfoFormat("initializeD2DConnection: connected: {0}", m_connection != null);
                return m_connection != null;
            }

            public bool validateDestinationParam(string path, string domain, string user, string password)
            {
                // Throws when no initializeD2DConnection call has succeeded, or when the latest
                // one failed.
                if (m_connection == null)
                {
                    throw new InvalidOperationException("validateDestinationParam: no connection to the engine.");
                }
                return m_connection.ValidateDestination(path, domain, user, password);
            }

            public bool testCloudConnection(string user, string password, CloudDestination cloudDest)
            {
                // No login is made here; the credentials go to the test call itself.
                return Engine().TestCloudConnection(user, password, cloudDest);
            }

            /// <summary>
            /// True when the engine already holds exactly this config.
            /// </summary>
            public bool validateConfig(IntegratedBackupD2DConfig config)
            {
                // Ordinal string equality of the engine's stored settings with this config's XML.
                // Any difference in whitespace, field order, values or runtime type of the config
                // gives false.
                return Engine().GetSettings() == Serialize(config);
            }

            /// <summary>
            /// Logs in on a new service. On refusal it writes the message into error and returns
            /// false without saving; on success error is left unchanged.
            /// </summary>
            public bool submitProfile(IntegratedBackupD2DConfig config, string user, string password, ref string error)
            {
                D2DWebService engine = Engine();
                if (!engine.Login(user, password))
                {
                    error = "The engine refused the admin account " + user + ".";
                    return false;
                }
                // Saves the same serialization that validateConfig compares against.
                engine.SaveSettings(Serialize(config));
                return true;
            }

            /// <summary>
            /// True while the engine is not frozen.
            /// </summary>
            public bool validateFrozen(IntegratedBackupD2DConfig config)
            {
                // No login is made before asking the engine whether it is frozen.
                return !Engine().IsFrozen();
            }

            public bool freezeD2D(IntegratedBackupD2DConfig config, string user, string password)
            {
                D2DWebService engine = Engine();
                if (!engine.Login(user, password))
                {
                    if (m_logger.IsErrorEnabled) m_logger.ErrorFormat("freezeD2D: the engine refused the admin account {0}.", user);
                    return false;
                }
                // Freeze is reached only after a successful login, and true is returned once it
                // has been called.
                engine.Freeze();
                return true;
            }

            /// <summary>
            /// The serializer is built for the runtime type, so a 17 config passed as the base type
            /// is still written with its own root element name.
            /// </summary>
            private static string Serialize(IntegratedBackupD2DConfig config)
            {
                using (StringWriter writer = new StringWriter())
                {
                    new XmlSerializer(config.GetType()).Serialize(writer, config);
                    return writer.ToString();
                }
            }
        }
        #endregion
    }
}

namespace dradaria.agent.IntegratedBackupD2DClient
{
    /// <summary>
    /// An engine profile as handed from the config reader to the client.
    /// </summary>
    public interface I_IntegratedBackupD2DConfig
    {
    }
}
