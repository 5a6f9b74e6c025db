/*
 * Turns the configuration tree sent by the server into a Profile for the integrated backup engine.
 * When that profile is new, changed or not yet applied, it hands it to a D2D client and stores the
 * client's result on IntegratedBackupMaint. create finds each known top-level section by its key
 * and fills a fresh settings object for it through ProcessSingleValueItems, which maps each
 * attribute key to the property carrying a matching ProfileKeyAttribute and sets it as a string.
 * PopulatePolyciesAndRules builds the file copy policies and rules, and device overrides may then
 * replace the machine sources or the archive setup. Before submission, DeduceDefaultValues fills
 * in destination, account and start date, and the appliance version and client factory pick the
 * legacy or the version 17 path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.Configuration;
using dradaria.agent.framework;
using dradaria.agent.framework.util;

using dradaria.agent.IntegratedBackupMaintenance.Profiles;

using System.Reflection;
using dradaria.agent.IntegratedBackupD2DClient;
using dradaria.agent.IntegratedBackupD2D17Client;

namespace dradaria.agent.IntegratedBackupMaintenance
{
    /// <summary>
    /// One shared reader. The constructor is private and the only object is the static one exposed
    /// by Instance, so the stored profile and both cached configs persist from one create call to
    /// the next. create reads and replaces that state without a lock.
    /// </summary>
    public class IntegratedBackupConfigReader
    {
        private AgentLog logger;
        /// <summary>
        /// Last profile accepted by create and the baseline for Compare. It starts as the empty
        /// Profile made by the constructor. It is replaced only when a valid incoming profile
        /// differs from it, or matches it while IntegratedBackupConfig reports the last one as not
        /// applied.
        /// </summary>
        private Profile profile;
        /// <summary>
        /// Configs returned by the D2D client after a submission. Only the 17 path writes the first
        /// field and only the legacy path writes the second. Neither path clears the field the
        /// other one owns.
        /// </summary>
        private I_IntegratedBackupD2D17Config m_integratedBackupD2D17ConfigCached;
        private I_IntegratedBackupD2DConfig m_integratedBackupD2DConfigCached;

        /// <summary>
        /// Built during type initialisation, so Instance always returns this same object.
        /// </summary>
        private static readonly IntegratedBackupConfigReader instance = new IntegratedBackupConfigReader();

        /// <summary>
        /// Decides which attribute keys carry base64 text that ProcessSingleValueItems decodes
        /// before assigning.
        /// </summary>
        private ParameterParseHelper m_parseHelper = new ParameterParseHelper();


        /// <summary>
        /// The logger has to exist before anything else runs, because every method logs through it.
        /// The empty Profile gives create something to call IsValid and Compare on from the very
        /// first push.
        /// </summary>
        private IntegratedBackupConfigReader()
        {
            logger = new AgentLog(log4net.LogManager.GetLogger(typeof(IntegratedBackupConfigReader)), null, null);

            profile = new Profile();
        }

        public static IntegratedBackupConfigReader Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Entry point for a configuration push. It returns without touching any state when the
        /// input is null or empty, or when its first element has no complex values. Otherwise it
        /// reads every known section into a temporary profile, decides whether that profile should
        /// replace the stored one, and submits it. Any exception that escapes the steps inside the
        /// try is logged by message only and ends the call at that point.
        /// </summary>
        public void create(T_Config[] IN_tConfig)
        {
            logger.Info("IntegratedBackupConfigReader: READ - START");
            System.Version maxLegacyVersion = new System.Version("9.5.1.0");

            // Parsed before the try. A malformed or null ApplianceVersion string therefore throws
            // out of create instead of being logged, and it does so even when the input later
            // turns out to be empty.
            Version applianceVersion = new Version(ApplianceConfig.Instance.ApplianceVersion);

            try
            {
                // Only the first element of the input is read; any further elements are ignored.
                if (IN_tConfig == null || IN_tConfig.Length <= 0 || IN_tConfig[0].complexValues == null)
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("IntegratedBackupConfigReader: Integrated Backup Configuration received from server is empty/invalid");
                    }
                    return;
                }

                // Every section is read into this scratch profile first. The stored profile stays
                // as it was unless the checks at the end accept the new one.
                Profile tempProfile = new Profile();

                T_Config[] firstLayerArray = IN_tConfig[0].complexValues;

                // -1 marks a section that was not found. Each block below checks for it and logs
                // an error instead of reading.
                int licenseTypeIndex = -1;
                int machineBackupSettingsIndex = -1;
                int fileBackupSettingsIndex = -1;
                int recoveryPointStorageIndex = -1;
                int credentialsIndex = -1;
                int backupShareIndex = -1;
                int deviceOverrideIndex = -1;
                int trayMonitorNotificationIndex = -1;
                int bucketRegionIndex = -1;

                // key1 is matched exactly and case-sensitively. When a key repeats, the later
                // element wins because its index overwrites the earlier one. An element with a
                // null key1 throws and ends create through the outer catch.
                for (int i = 0; i < firstLayerArray.Length; i++)
                {
                    if (firstLayerArray[i].key1.Equals("backupLicenseType"))
                    {
                        licenseTypeIndex = i;
                    }
                    else if (firstLayerArray[i].key1.Equals("Machine Backup Settings"))
                    {
                        machineBackupSettingsIndex = i;
                    }
                    else if (firstLayerArray[i].key1.Equals("File Backup Settings"))
                    {
                        fileBackupSettingsIndex = i;
                    }
                    else if (firstLayerArray[i].key1.Equals("Recovery Point Storage"))
                    {
                        recoveryPointStorageIndex = i;
                    }
                    else if (firstLayerArray[i].key1.Equals("BackupManagerCredential"))
                    {
                        credentialsIndex = i;
                    }
                    else if (firstLayerArray[i].key1.Equals("BackupShare"))
                    {
                        backupShareIndex = i;
                    }
                    else if (firstLayerArray[i].key1.Equals("DeviceConfigGroup"))
                    {
                        deviceOverrideIndex = i;
                    }
                    else if (firstLayerArray[i].key1.Equals("Profile.Prefernces.trayMonitorNotifications"))
                    {
                        trayMonitorNotificationIndex = i;
                    }
                    else if (firstLayerArray[i].key1.Equals("BackupAmazonCloudBucket"))
                    {
                        bucketRegionIndex = i;
                    }
                }
                

                // Preferences is created only here, so the profile has none when this section is
                // missing.
                if (trayMonitorNotificationIndex != -1)
                {
                    T_Config trayMonitorElement = firstLayerArray[trayMonitorNotificationIndex];

                    string topLevelKey = trayMonitorElement.key1;                    

                    if (!String.IsNullOrEmpty(topLevelKey) && String.Equals(topLevelKey, "Profile.Prefernces.trayMonitorNotifications", StringComparison.OrdinalIgnoreCase))
                    {
                        Preferences preferences = new Preferences();
                        // Only the first value is used. An element with an empty values array
                        // throws here and ends create.
                        preferences.TrayMonitorNotification = trayMonitorElement.values[0].ToString();
                        tempProfile.Preferences = preferences;

                        logger.InfoFormat(" NOTE: Tray Monitor Notifications --> {0} ", tempProfile.Preferences.TrayMonitorNotification);
                    }
                }



                // The license type is written straight to IntegratedBackupConfig, not to the
                // temporary profile. It therefore takes effect even if the profile is later
                // rejected as invalid. Matching ignores case, so "backupmanageradvanced" maps to
                // Advanced.
                if (licenseTypeIndex != -1)
                {
                    T_Config licenseTypeElement = firstLayerArray[licenseTypeIndex];
                    // Only the first value is read. An element with no values throws and ends
                    // create through the outer catch.
                    string licenseType = licenseTypeElement.values[0];

                    if (!String.IsNullOrEmpty(licenseType))
                    {
                        if (String.Equals(licenseType, "BackupManagerStandard", StringComparison.OrdinalIgnoreCase))
                        {
                            IntegratedBackupConfig.Instance.LicenseType = IntegratedBackupDownloadValidator.LicenseType.Standard;
                            logger.Info(" NOTE: Backup License Type: BackupManagerStandard --> Standard ");
                        }
                        else if (String.Equals(licenseType, "BackupManagerAdvanced", StringComparison.OrdinalIgnoreCase))
                        {
                            IntegratedBackupConfig.Instance.LicenseType = IntegratedBackupDownloadValidator.LicenseType.Advanced;
                            logger.Info(" NOTE: Backup License Type: BackupManagerAdvanced --> Advanced ");
                        }
                        else if (String.Equals(licenseType, "BackupManagerSBS", StringComparison.OrdinalIgnoreCase))
                        {
                            IntegratedBackupConfig.Instance.LicenseType = IntegratedBackupDownloadValidator.LicenseType.SBS;
                            logger.Info(" NOTE: Backup License Type: BackupManagerSBS --> SBS ");
                        }
                        else if (String.Equals(licenseType, "BackupManagerWorkstation", StringComparison.OrdinalIgnoreCase))
                        {
                            IntegratedBackupConfig.Instance.LicenseType = IntegratedBackupDownloadValidator.LicenseType.Workstation;
                            logger.Info(" NOTE: Backup License Type: BackupManagerWorkstation --> Workstation ");
                        }
                        else
                        {
                            // An unrecognised name falls back to Standard rather than keeping the
                            // previous license type.
                            if (logger.IsErrorEnabled)
                            {
                                logger.ErrorFormat("IntegratedBackupSettingsReader: *** ERROR *** : Unknown backup license type was provided: {0}. Setting license type to \"Standard\".", licenseType);
                            }
                            IntegratedBackupConfig.Instance.LicenseType = IntegratedBackupDownloadValidator.LicenseType.Standard;
                            logger.Info(" NOTE: Backup License Type: Not Valid --> Standard ");
                        }
                    }
                    else
                    {
                        // A null or empty first value also falls back to Standard.
                        if (logger.IsErrorEnabled)
                        {
                            logger.Error("IntegratedBackupSettingsReader: *** ERROR *** : Backup license type was null or emtpy. Setting license type to \"Standard\".");
                        }
                        IntegratedBackupConfig.Instance.LicenseType = IntegratedBackupDownloadValidator.LicenseType.Standard;
                        logger.Info(" NOTE: Backup License Type: null or empty --> Standard ");
                    }
                }
                else
                {
                    // When the section is missing nothing is written, so the license type from an
                    // earlier push stays in effect.
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("IntegratedBackupSettingsReader: create *** ERROR Config for Backup License Type was not provided in T_Config[] from DMS.");
                    }
                }

                // The section's child array goes to BuildConfigItem as is. MachineBackupSettings
                // is attached to the profile only when single value items come back, so it can
                // stay null for the override and default steps that use it later.
                if (machineBackupSettingsIndex != -1)
                {
                    T_Config machineBackupSettingsElement = firstLayerArray[machineBackupSettingsIndex];
                    T_Config[] secondLayerArray = machineBackupSettingsElement.complexValues;

                    ConfigHolder machineBackupSettingsConfigHolder = new BuildConfigItem(secondLayerArray).populate();
                    MachineBackupSettings machineBackupSettings = new MachineBackupSettings();
                    // Every public property of the target type is a candidate.
                    // ProcessSingleValueItems matches them by ProfileKeyAttribute name, not by
                    // property name.
                    PropertyInfo[] machineBackupSettingsPropertyInfo = typeof(MachineBackupSettings).GetProperties();

                    SingleValueConfigItem[] machinBackupSingleValueItems = machineBackupSettingsConfigHolder.getSingleValueItems();
                    if (machinBackupSingleValueItems != null)
                    {
                        string sectionName = "Machine Backup Settings";
                        ProcessSingleValueItems(sectionName, machinBackupSingleValueItems, machineBackupSettingsPropertyInfo, machineBackupSettings);
                        // Attached after filling, so properties whose keys did not arrive keep the
                        // values of a freshly constructed MachineBackupSettings.
                        tempProfile.MachineBackupSettings = machineBackupSettings;
                    }
                    else
                    {
                        logger.Info(" *** INFO: Config for Machine Backup Settings does not have any single value items");
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("IntegratedBackupSettingsReader: create *** ERROR Config for Machine Backup Settings was not provided in T_Config[] from DMS.");
                    }
                }

                if (fileBackupSettingsIndex != -1)
                {
                    T_Config fileBackupSettingsElement = firstLayerArray[fileBackupSettingsIndex];
                    T_Config[] secondLayerArray = fileBackupSettingsElement.complexValues;

                    ConfigHolder fileBackupSettingsConfigHolder = new BuildConfigItem(secondLayerArray).populate();
                    FileBackupSettings fileBackupSettings = new FileBackupSettings();
                    PropertyInfo[] fileBackupSettingsPropertyInfo = typeof(FileBackupSettings).GetProperties();

                    SingleValueConfigItem[] fileBackupSingleValueItems = fileBackupSettingsConfigHolder.getSingleValueItems();
                    if (fileBackupSingleValueItems != null)
                    {

                        // The archive setup is read from the same child array, and only when
                        // single value items exist. A null result means PopulatePolyciesAndRules
                        // hit an exception, and the profile then holds a null
                        // ArchiveConfiguration.
                        ArchiveConfiguration archiveConfig = PopulatePolyciesAndRules(secondLayerArray);
                        tempProfile.ArchiveConfiguration = archiveConfig;

                        string sectionName = "File Backup Settings";
                        ProcessSingleValueItems(sectionName, fileBackupSingleValueItems, fileBackupSettingsPropertyInfo, fileBackupSettings);
                        tempProfile.FileBackupSettings = fileBackupSettings;
                    }
                    else
                    {
                        if (logger.IsInfoEnabled)
                        {
                            logger.Info(" *** INFO: Config for File Backup Settings does not have any single value items.");
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("IntegratedBackupSettingsReader: create *** ERROR Config for File Backup Settings was not provided in T_Config[] from DMS.");
                    }
                }

                // Read the same way as the machine section. The storage object is attached only
                // when it has single value items.
                if (recoveryPointStorageIndex != -1)
                {
                    T_Config recoveryPointStorageElement = firstLayerArray[recoveryPointStorageIndex];
                    T_Config[] secondLayerArray = recoveryPointStorageElement.complexValues;

                    ConfigHolder recoveryPointStorageConfigHolder = new BuildConfigItem(secondLayerArray).populate();
                    RecoveryPointStorage recoveryPointStorage = new RecoveryPointStorage();
                    PropertyInfo[] recoveryPointStoragePropertyInfo = typeof(RecoveryPointStorage).GetProperties();

                    SingleValueConfigItem[] recoveryPointStorageSingleValueItems = recoveryPointStorageConfigHolder.getSingleValueItems();
                    if (recoveryPointStorageSingleValueItems != null)
                    {

                        string sectionName = "Recovery Point Storage";
                        ProcessSingleValueItems(sectionName, recoveryPointStorageSingleValueItems, recoveryPointStoragePropertyInfo, recoveryPointStorage);
                        tempProfile.RecoveryPointStorage = recoveryPointStorage;
                    }
                    else
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.Error(" *** INFO: Config for Recovery Point Storage does not have any single value items");
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("IntegratedBackupSettingsReader: create *** ERROR Config for Recovery Point Storage was not provided in T_Config[] from DMS.");
                    }
                }

                if (credentialsIndex != -1)
                {
                    T_Config credentialsElement = firstLayerArray[credentialsIndex];

                    // Credentials, backup share and bucket region are wrapped. A new T_Config
                    // holds only the section's complex values, and a one-element array of it goes
                    // to BuildConfigItem, so the original element's key1 and values are not passed
                    // on.
                    T_Config credentialsConfig = new T_Config();
                    credentialsConfig.complexValues = credentialsElement.complexValues;
                    T_Config[] backupShareArray = new T_Config[1];
                    backupShareArray[0] = credentialsConfig;

                    ConfigHolder credentialsHolder = new BuildConfigItem(backupShareArray).populate();
                    Credentials credentialsObject = new Credentials();
                    PropertyInfo[] credentialsPropertyInfo = typeof(Credentials).GetProperties();

                    SingleValueConfigItem[] credentialsSingleValueItems = credentialsHolder.getSingleValueItems();

                    if (credentialsSingleValueItems != null)
                    {

                        string sectionName = "Credentials";
                        ProcessSingleValueItems(sectionName, credentialsSingleValueItems, credentialsPropertyInfo, credentialsObject);
                        tempProfile.Credentials = credentialsObject;
                    }
                    else
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.Error(" *** INFO: Config for credentials does not have any single value items");
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("IntegratedBackupSettingsReader: create *** ERROR Config for credentials was not provided in T_Config[] from DMS.");
                    }
                }


                // The backup share values feed DeduceBackupDestination. That method copies the
                // share URL, user name and password into the machine settings when the profile
                // does not supply its own destination.
                if (backupShareIndex != -1)
                {
                    T_Config backupShareElement = firstLayerArray[backupShareIndex];

                    T_Config backupShareConfig = new T_Config();
                    backupShareConfig.complexValues = backupShareElement.complexValues;
                    T_Config[] backupShareArray = new T_Config[1];
                    backupShareArray[0] = backupShareConfig;

                    ConfigHolder backupShareHolder = new BuildConfigItem(backupShareArray).populate();
                    BackupShare backupShareObject = new BackupShare();
                    PropertyInfo[] backupSharePropertyInfo = typeof(BackupShare).GetProperties();

                    SingleValueConfigItem[] backupShareSingleValueItems = backupShareHolder.getSingleValueItems();

                    if (backupShareSingleValueItems != null)
                    {

                        string sectionName = "Backup Share";
                        ProcessSingleValueItems(sectionName, backupShareSingleValueItems, backupSharePropertyInfo, backupShareObject);
                        tempProfile.BackupShare = backupShareObject;
                    }
                    else
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.Error(" *** INFO: Config for Backup Share does not have any single value items");
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("IntegratedBackupSettingsReader: create *** ERROR Config for Backup Share was not provided in T_Config[] from DMS.");
                    }
                }

                if (bucketRegionIndex != -1)
                {
                    T_Config bucketRegionElement = firstLayerArray[bucketRegionIndex];

                    T_Config backupRegionConfig = new T_Config();
                    backupRegionConfig.complexValues = bucketRegionElement.complexValues;
                    T_Config[] bucketRegionArray = new T_Config[1];
                    bucketRegionArray[0] = backupRegionConfig;

                    ConfigHolder bucketRegionHolder = new BuildConfigItem(bucketRegionArray).populate();
                    // BucketRegion is only a scratch object; of its properties, only Bucket_Region
                    // is kept.
                    BucketRegion backupBucketRegionObject = new BucketRegion();
                    PropertyInfo[] bucketRegionPropertyInfo = typeof(BucketRegion).GetProperties();

                    SingleValueConfigItem[] bucketRegionItems = bucketRegionHolder.getSingleValueItems();

                    if (bucketRegionItems != null)
                    {

                        string sectionName = "Bucket Region";
                        ProcessSingleValueItems(sectionName, bucketRegionItems, bucketRegionPropertyInfo, backupBucketRegionObject);
                        // The region is stored on FileBackupSettings rather than as a profile part
                        // of its own. This block therefore relies on the file backup section
                        // having been read above. If FileBackupSettings is still null, this
                        // assignment throws and the outer catch ends create.
                        tempProfile.FileBackupSettings.DestinitionCloudBucketSettingsRegion = backupBucketRegionObject.Bucket_Region;
                    }
                    else
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.Error(" *** INFO: Config for Bucket Region does not have any single value items");
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("IntegratedBackupSettingsReader: create *** ERROR Config for Bucket Region was not provided in T_Config[] from DMS.");
                    }
                }

                // Device overrides can replace the machine backup sources and the file copy
                // policies. They are read after the profile sections because they write into the
                // objects those sections created.
                if (deviceOverrideIndex != -1)
                {
                    T_Config deviceOverrideElement = firstLayerArray[deviceOverrideIndex];

                    T_Config[] deviceConfigGroupArray = deviceOverrideElement.complexValues;

                    T_Config[] useDeviceConfigArray = null;

                    // Two layouts are accepted: the group's children are either the override
                    // entries themselves, or sit one level deeper under the first child. The first
                    // child's complexValues decides which. An empty group array throws here.
                    if (deviceConfigGroupArray[0].complexValues == null)
                    {
                        useDeviceConfigArray = deviceConfigGroupArray;
                    }
                    else
                    {
                        useDeviceConfigArray = deviceConfigGroupArray[0].complexValues;
                    }

                    int machineBkpSectionIndex = -1;
                    int fileBackupSectionIndex = -1;
                    int useDeviceConfigGroupIndex = -1;

                    // Exact key match; the last occurrence of a repeated key wins.
                    for (int j = 0; j < useDeviceConfigArray.Length; j++)
                    {
                        if (useDeviceConfigArray[j].key1.Equals("machineBkpSection"))
                        {
                            machineBkpSectionIndex = j;
                        }
                        else if (useDeviceConfigArray[j].key1.Equals("fileBackupSection"))
                        {
                            fileBackupSectionIndex = j;
                        }
                        else if (useDeviceConfigArray[j].key1.Equals("useDeviceConfigGroup"))
                        {
                            useDeviceConfigGroupIndex = j;
                        }
                    }

                    // Overrides stay off unless the flag entry exists with exactly one value.
                    bool isUseDeviceConfigGroup = false;

                    if (useDeviceConfigGroupIndex != -1)
                    {
                        T_Config useDeviceConfigGoupIndex = useDeviceConfigArray[useDeviceConfigGroupIndex];
                        if (useDeviceConfigGoupIndex.values.Length == 1)
                        {
                            // Boolean.Parse accepts only "true" or "false", in any case and with
                            // surrounding whitespace. Anything else throws and ends create through
                            // the outer catch.
                            isUseDeviceConfigGroup = Boolean.Parse(useDeviceConfigGoupIndex.values[0]);
                        }
                        else
                        {
                            logger.Info(" 	 *** ERROR: Invalid structure for the useDeviceConfigGrout section in the profile.");
                        }
                    }

                    if (isUseDeviceConfigGroup)
                    {
                        // Both section indices are used as found. If the flag is true but either
                        // section is absent, the index is -1, the array access throws, and create
                        // ends without a submission.
                        T_Config[] deviceOveerBackupSoureArray = useDeviceConfigArray[machineBkpSectionIndex].complexValues;
                        ConfigHolder deviceOverrideBackupSourceHolder = new BuildConfigItem(deviceOveerBackupSoureArray).populate();
                        BackupSourceOverwrites deviceOverrideBackupSource = new BackupSourceOverwrites();
                        PropertyInfo[] deviceOverrideBackupSourcePropertyInfo = typeof(BackupSourceOverwrites).GetProperties();
                        SingleValueConfigItem[] deviceOverrideBackupSourceSingleValueItems = deviceOverrideBackupSourceHolder.getSingleValueItems();
                        if (deviceOverrideBackupSourceSingleValueItems != null)
                        {
                            string sectionName = "DEVICE OVERRITES: Backup Source";
                            ProcessSingleValueItems(sectionName, deviceOverrideBackupSourceSingleValueItems, deviceOverrideBackupSourcePropertyInfo, deviceOverrideBackupSource);
                            // A UseProfileSettings value of "false" means the device values win.
                            // The full-machine choice and the sources replace those from Machine
                            // Backup Settings, so that section must have produced an object, or
                            // this throws.
                            if (!Boolean.Parse(deviceOverrideBackupSource.UseProfileSettings))
                            {
                                tempProfile.MachineBackupSettings.BackupVolumesFullMachine = deviceOverrideBackupSource.FullMachineBackup;
                                tempProfile.MachineBackupSettings.Sources = deviceOverrideBackupSource.Sources;
                                logger.Info(" 	 ***************************************************");
                                logger.Info(" 	 *** NOTE: Using device overrides for: Backup Source");
                                logger.Info(" 	 ***************************************************");
                            }
                            else
                            {
                                logger.Info(" 	 ******************************************************");
                                logger.Info(" 	 *** NOTE: NOT Using device overrides for: Backup Source");
                                logger.Info(" 	 *****************************************************");
                            }
                        }

                        // The file copy override is read independently of the backup source
                        // result, so either one, both or neither may apply.
                        T_Config[] deviceOveerFileCopySourceArray = useDeviceConfigArray[fileBackupSectionIndex].complexValues;
                        ConfigHolder deviceOverrideFileCopySourceHolder = new BuildConfigItem(deviceOveerFileCopySourceArray).populate();

                        FileCopySourceOverwrites deviceOverrideFileCopySource = new FileCopySourceOverwrites();
                        PropertyInfo[] deviceOverrideFileCopySourcePropertyInfo = typeof(FileCopySourceOverwrites).GetProperties();
                        SingleValueConfigItem[] deviceOverrideFileCopySourceSingleValueItems = deviceOverrideFileCopySourceHolder.getSingleValueItems();

                        if (deviceOverrideFileCopySourceSingleValueItems != null)
                        {
                            string sectionName = "DEVICE OVERRITES: File Copy Source";
                            ProcessSingleValueItems(sectionName, deviceOverrideFileCopySourceSingleValueItems, deviceOverrideFileCopySourcePropertyInfo, deviceOverrideFileCopySource);

                            if (!Boolean.Parse(deviceOverrideFileCopySource.UseProfileSettings))
                            {
                                // When the device overrides the file copy source, the whole
                                // archive configuration is rebuilt from the override section. This
                                // discards the policies read from File Backup Settings.
                                ArchiveConfiguration archiveConfig = PopulatePolyciesAndRules(deviceOveerFileCopySourceArray);
                                tempProfile.ArchiveConfiguration = archiveConfig;
                                logger.Info(" 	 *******************************************************");
                                logger.Info(" 	 *** NOTE: Using device overrides for: File Copy Source");
                                logger.Info(" 	 *******************************************************");
                            }
                            else
                            {
                                logger.Info(" 	 ***********************************************************");
                                logger.Info(" 	 *** NOTE: NOT Using device overrides for: File Copy Source");
                                logger.Info(" 	 ***********************************************************");
                            }
                        }
                    }
                    else
                    {
                        // Reached when the flag is false, missing, or does not have exactly one
                        // value.
                        logger.Info(" 	 *****************************************");
                        logger.Info(" 	 *** NOTE: NOT Using ANY device overrides.");
                        logger.Info(" 	 *****************************************");
                    }
                }

                // Set only in the cases where the stored profile is replaced, and it then triggers
                // exactly one submission.
                bool profileIsApplicable = false;

                // An invalid incoming profile leaves both the stored profile and submission
                // untouched. Only the license type written above has already changed.
                if (tempProfile.IsValid())
                {
                    // First acceptance: the stored profile does not pass IsValid, so the new one
                    // is taken without comparison. Defaults are deduced only after it has become
                    // the stored profile.
                    if (!profile.IsValid())
                    {
                        profile = tempProfile;
                        DeduceDefaultValues(profile);
                        profileIsApplicable = true;
                        logger.Info("IntegratedBackupSettingsReader: Received first profile. Changes will be applied.");
                    }
                    else if (profile.IsValid())
                    {
                        // Defaults are deduced on the incoming profile before Compare, so both
                        // sides hold the derived destination, account and start date. This call
                        // also writes the user name and password into IntegratedBackupConfig even
                        // when the result turns out to be identical.
                        DeduceDefaultValues(tempProfile);
                        if (!profile.Compare(tempProfile, logger))
                        {
                            profile = tempProfile;
                            profileIsApplicable = true;
                            logger.Info("IntegratedBackupSettingsReader: *** NOTE *** Received consecutive profile. Changes will be applied.");
                        }
                        else if (!IntegratedBackupConfig.Instance.IsProfileApplied)
                        {
                            // Identical content is still resubmitted while IntegratedBackupConfig
                            // reports the last profile as not applied. Each push therefore gives a
                            // failed apply another try.
                            profile = tempProfile;
                            profileIsApplicable = true;
                            logger.Info("IntegratedBackupSettingsReader:  *** NOTE ***  Profile has failed to apply. Submitting the profile again to be applied.");
                        }
                        else
                        {
                            // Only identical content with IsProfileApplied true leads to no
                            // submission.
                            logger.Info("IntegratedBackupSettingsReader:  *** NOTE ***  Received profile which is identical to applied profile. Changes will not be applied.");
                        }
                    }

                    // An applicable profile is submitted once, through the client the appliance
                    // and the engine family call for.
                    if (profileIsApplicable)
                    {
                        if (applianceVersion <= maxLegacyVersion)
                        {
                            // The stored profile has already been replaced by now. If submission
                            // fails, an identical later push is resent only through the
                            // IsProfileApplied check.
                            SubmitD2DConfigToMaintForProcessing(profile);
                        }
                        else if (D2DClientFactory.Instance.GetSupportedVersion() == D2DClientFactory.SupportedVersion.Seventeen)
                        {
                            SubmitD2D17ConfigToMaintForProcessing(profile);
                        }
                        else
                        {
                            SubmitD2DConfigToMaintForProcessing(profile);
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("IntegratedBackupSettingsReader: create *** ERROR Profile was Invalid. Did not submit it for processing.");
                    }
                }

            }
            catch (Exception e)
            {
                // Only the message is logged, not the stack. The stored profile keeps whatever
                // value it had when the exception was thrown.
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("IntegratedBackupSettingsReader: create *** ERROR : {0}", e.Message);
                }
            }
            finally
            {
                // Also runs on the early empty-input return, since that return sits inside the
                // try.
                logger.Info("IntegratedBackupConfigReader: READ - END");
            }
        }

        /// <summary>
        /// Order matters. The destination is copied from the backup share first, then the account
        /// is chosen and published to IntegratedBackupConfig, then the schedule start date is
        /// fixed. Each step wraps its work in its own try/catch.
        /// </summary>
        private void DeduceDefaultValues(Profile IN_profile)
        {
            DeduceBackupDestination(IN_profile);
            WriteUserNameAndPassword(IN_profile);
            DeduceScheduleStartDate(IN_profile);
        }

        /// <summary>
        /// Sets BackupStartDate from the registry install date when UseInstallDate converts to
        /// true; otherwise it keeps the date that came with the profile. An exception, such as a
        /// flag that is not boolean text or a registry date in another format, is handled by the
        /// catch.
        /// </summary>
        private void DeduceScheduleStartDate(Profile IN_profile)
        {
            try
            {
                if (Convert.ToBoolean(IN_profile.MachineBackupSettings.UseInstallDate))
                {
                    IN_profile.MachineBackupSettings.BackupStartDate = getD2DInstallDateFromRegistry();
                    logger.InfoFormat("IntegratedBackupSettingsReader: *** NOTE *** Will be using Install Date for Backup Manager Schedule: [{0}]", IN_profile.MachineBackupSettings.BackupStartDate);
                }
                else
                {
                    logger.InfoFormat("IntegratedBackupSettingsReader: *** NOTE ***  Will be using N-Central Date for Backup Manager Schedule: [{0}]", IN_profile.MachineBackupSettings.BackupStartDate);
                }
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("IntegratedBackupSettingsReader: *** ERROR *** Caught exception determining InstallDate: {0}", e.Message);
                    logger.Error("Will use fallback date of \"now\" for Backup Manager Schedule start time.");
                }
                // The fallback uses local time in the same yyyy-MM-dd form that
                // getD2DInstallDateFromRegistry returns, so the start date has one format
                // whichever path set it.
                IN_profile.MachineBackupSettings.BackupStartDate = DateTime.Now.ToString("yyyy-MM-dd");
            }


        }

        /// <summary>
        /// Looks under the 64-bit uninstall key for the entry whose DisplayName is the managed
        /// family's, then reads its InstallDate.
        /// </summary>
        private string getD2DInstallDateFromRegistry()
        {
            string installDateToken = RegistryUtil.GetDataBy_KeyValueNameAndValueData64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE,
                                    "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", "DisplayName", IntegratedBackupClient.Instance.GetDisplayName(), "InstallDate");
            // No matching uninstall entry, or an empty InstallDate, yields today's date instead of
            // an error.
            if (String.IsNullOrEmpty(installDateToken))
            {
                return DateTime.Now.ToString("yyyy-MM-dd");
            }
            // The registry value must be exactly eight digits in yyyyMMdd order. The null provider
            // means the current culture is used. Any other shape throws a FormatException, which
            // DeduceScheduleStartDate catches. The result is rewritten with dashes as
            // year-month-day.
            DateTime installDate = System.DateTime.ParseExact(installDateToken,
                                  "yyyyMMdd",
                                   null);
            return installDate.ToString("yyyy-MM-dd");

        }

        /// <summary>
        /// Builds the file copy archive setup. It looks one level into each element of contentArray
        /// for a child keyed policyList in any case. The inner break stops only that element's
        /// scan, so when several elements have one, the last element's list is used. Each policy is
        /// then read on its own together with its rules. The result is an empty configuration when
        /// no list exists and null when anything throws.
        /// </summary>
        private ArchiveConfiguration PopulatePolyciesAndRules(T_Config[] contentArray)
        {
            try
            {
                ArchiveConfiguration archiveConfigToReturn = new ArchiveConfiguration();
                string policyListString = "policyList";
                string ruleListString = "rulesList";
                T_Config policyParentElement = null;

                // An element whose complexValues is null makes the inner foreach throw, which
                // leads to the null return.
                foreach (T_Config firstLayerTconfig in contentArray)
                {
                    T_Config[] secondLayerTconfigArray = firstLayerTconfig.complexValues;
                    foreach (T_Config secondLayerTconfig in secondLayerTconfigArray)
                    {
                        if (secondLayerTconfig.key1.Equals(policyListString, StringComparison.OrdinalIgnoreCase))
                        {
                            policyParentElement = secondLayerTconfig;
                            break;
                        }
                    }
                }

                if (policyParentElement != null)
                {
                    T_Config[] policyParentElementArray = policyParentElement.complexValues;
                    foreach (T_Config element in policyParentElementArray)
                    {
                        // Add single items for this source/policy
                        T_Config[] items = new T_Config[1];
                        items[0] = element;
                        // Each policy gets a holder built from a one-element array that contains
                        // only that policy.
                        ConfigHolder policyConfigHolder = new BuildConfigItem(items).populate();

                        // One ArchiveSourceInfoConfiguration is made per policy element. It is
                        // added to the result even when it carries no policy or rules.
                        ArchiveSourceInfoConfiguration archivePolicyConfig = new ArchiveSourceInfoConfiguration();
                        SingleValueConfigItem[] policySingleValueItem = policyConfigHolder.getSingleValueItems();
                        PropertyInfo[] policyPropertyInfos;
                        Policy genericPolicyObject;

                        // The shape of the policy is chosen by attribute count. A policy with more
                        // attributes than the base Policy keys is read as PolicyDeleteSources.
                        // A policy without single value items takes the base Policy shape and is
                        // added without its settings below.
                        if (policySingleValueItem == null || ((ConfigItem)policySingleValueItem[0]).getAttributes().Count <= new Policy().policySettingsKeys.Count)
                        {
                            policyPropertyInfos = typeof(Policy).GetProperties();
                            genericPolicyObject = new Policy();
                        }
                        else
                        {
                            policyPropertyInfos = typeof(PolicyDeleteSources).GetProperties();
                            genericPolicyObject = new PolicyDeleteSources();
                        }
                        
                        // Only the first single value item's attribute count chose the shape
                        // above, but every item is applied to the chosen object.
                        if (policySingleValueItem != null)
                        {
                            string sectionName = "File Copy Policie";
                            ProcessSingleValueItems(sectionName, policySingleValueItem, policyPropertyInfos, genericPolicyObject);
                            archivePolicyConfig.SetPolicy(genericPolicyObject);

                            

                            // rulesList is searched among this policy's own children, ignoring
                            // case, and the first match is used. A policy whose complexValues is
                            // null throws here and leads to the null return.
                            T_Config ruleParentElement = null;                           

                            // Find the array for rules for this policy
                            foreach (T_Config element2 in element.complexValues)
                            {                                
                                if (element2.key1.Equals(ruleListString, StringComparison.OrdinalIgnoreCase))
                                {                                    
                                    ruleParentElement = element2;
                                    break;
                                }
                            }

                            if (ruleParentElement != null)
                            {
                                // Each rule is read from its own one-element array. Rules that
                                // yield no single value items are skipped without a log entry.
                                foreach (T_Config rule in ruleParentElement.complexValues)
                                {
                                    Rule ruleToSet = new Rule();
                                    T_Config[] ruleTempArray = new T_Config[1];
                                    ruleTempArray[0] = rule;
                                    ConfigHolder ruleConfigHolder = new BuildConfigItem(ruleTempArray).populate();
                                    PropertyInfo[] rulePropertyInfos = typeof(Rule).GetProperties();
                                    SingleValueConfigItem[] ruleSingleValueItem = ruleConfigHolder.getSingleValueItems();
                                    if (ruleSingleValueItem != null)
                                    {
                                        string sectionName2 = "Processing Rule";
                                        ProcessSingleValueItems(sectionName2, ruleSingleValueItem, rulePropertyInfos, ruleToSet);
                                        archivePolicyConfig.AddRule(ruleToSet);
                                    }
                                }                                
                            }                            
                        }                                                
                        // Added after its rules, so the policy entry appears in the result in the
                        // same order as in the policy list.
                        archiveConfigToReturn.AddArchiveSourceInfoConfiguration(archivePolicyConfig);                        
                    }                                        
                }
                else
                {
                    // A missing policy list is logged at error level, but the method still returns
                    // the empty configuration built above.
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("PopulatePolyciesAndRules: *** NOTE Complex structure does not have any policies or rules.");
                    }
                }

                return archiveConfigToReturn;

            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("PopulatePolyciesAndRules: *** ERROR Failed to populate polycies and rules. Error: {0}", e.Message);
                }
            }
            // Reached only after an exception, because the try returns on success. The caller
            // stores the null return as the profile's ArchiveConfiguration.
            if (logger.IsErrorEnabled)
            {
                logger.Error("PopulatePolyciesAndRules: *** ERROR Failed to populate polycies and rules. File copy policy list was --- NULL.");
            }
            return null;
        }

        /// <summary>
        /// Legacy submission. It builds the D2D profile, stores the client's resulting config on
        /// IntegratedBackupMaint and in the local cache, then raises the BackupManager config
        /// notification. An exception at any step is logged by stack trace and skips the remaining
        /// steps, so no notification follows a profile that failed to build.
        /// </summary>
        private void SubmitD2DConfigToMaintForProcessing(Profile IN_profile)
        {
            try
            {
                // A new client is made for each submission; nothing from an earlier client is
                // reused.
                IntegratedBackupD2DClient ibD2DClient = new IntegratedBackupD2DClient();
                ibD2DClient.CreateD2DProfile(IN_profile);

                IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig = ibD2DClient.getIntegratedBackupD2DConfig();
                this.IntegratedBackupD2DConfigCached = ibD2DClient.getIntegratedBackupD2DConfig();

                // Raised only after both stores hold the new config.
                AgentConfigManager.NotifyConfigValue("BackupManager", "true", null);

                logger.Info("SubmitD2DConfigToMaintForProcessing: Sending an event for the profile to be applied.");
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("SubmitD2DConfigToMaintForProcessing: *** ERROR Failed to submit D2D config to maint for processing. Error: {0}", e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Same sequence as the legacy path, but through CreateD2DProfile17 and the 17 config
        /// properties. The client type is the same for both paths.
        /// </summary>
        private void SubmitD2D17ConfigToMaintForProcessing(Profile IN_profile)
        {
            try
            {
                IntegratedBackupD2DClient ibD2DClient = new IntegratedBackupD2DClient();
                ibD2DClient.CreateD2DProfile17(IN_profile);

                IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig17 = ibD2DClient.getIntegratedBackupD2DConfig17();
                this.IntegratedBackupD2D17ConfigCached = ibD2DClient.getIntegratedBackupD2DConfig17();

                AgentConfigManager.NotifyConfigValue("BackupManager", "true", null);

                logger.Info("SubmitD2D17ConfigToMaintForProcessing: Sending an event for the profile to be applied.");
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("SubmitD2D17ConfigToMaintForProcessing: *** ERROR Failed to submit D2D config to maint for processing. Error: {0}", e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Written by SubmitD2D17ConfigToMaintForProcessing after a successful build. It stays null
        /// until that happens or until something else assigns it through the public setter.
        /// </summary>
        public I_IntegratedBackupD2D17Config IntegratedBackupD2D17ConfigCached
        {
            get { return m_integratedBackupD2D17ConfigCached; }
            set { m_integratedBackupD2D17ConfigCached = value; }
        }

        /// <summary>
        /// Written by SubmitD2DConfigToMaintForProcessing after a successful build. It stays null
        /// until that happens or until something else assigns it through the public setter.
        /// </summary>
        public I_IntegratedBackupD2DConfig IntegratedBackupD2DConfigCached
        {
            get { return m_integratedBackupD2DConfigCached; }
            set { m_integratedBackupD2DConfigCached = value; }
        }

        /// <summary>
        /// Chooses the account the backup client uses and publishes it to IntegratedBackupConfig.
        /// With UseProfileCredentials true, the profile's admin user and password are used
        /// unchanged. Otherwise the device's agent probe account is copied both into
        /// IntegratedBackupConfig and into the machine settings, so the submitted profile carries
        /// it too.
        /// </summary>
        private void WriteUserNameAndPassword(Profile IN_profile)
        {
            try
            {
                if (IN_profile.MachineBackupSettings != null)
                {
                    // A flag that does not convert to a boolean throws, and the catch leaves the
                    // published user name and password as they were.
                    bool useProfilePassword = Convert.ToBoolean(IN_profile.MachineBackupSettings.UseProfileCredentials);
                    if (useProfilePassword)
                    {
                        IntegratedBackupConfig.Instance.IntegratedBackupPassword = IN_profile.MachineBackupSettings.AdminPassword;
                        if (logger.IsInfoEnabled)
                        {
                            logger.Info("WriteUserNameAndPassword: *** NOTE: Setting Integrated Backup Password to default D2D profile Password");
                        }

                        IntegratedBackupConfig.Instance.IntegratedBackupUser = IN_profile.MachineBackupSettings.AdminUserName;
                        if (logger.IsInfoEnabled)
                        {
                            logger.Info("WriteUserNameAndPassword: *** NOTE: Setting Integrated Backup User Name to default D2D profile User Name.");
                        }
                    }
                    else
                    {
                        // The password is written before the user name. If Credentials is null,
                        // this first read throws, so neither value is changed.
                        IntegratedBackupConfig.Instance.IntegratedBackupPassword = IN_profile.Credentials.AgentProbeAccountPassword;
                        IN_profile.MachineBackupSettings.AdminPassword = IN_profile.Credentials.AgentProbeAccountPassword;
                        if (logger.IsInfoEnabled)
                        {
                            logger.Info("WriteUserNameAndPassword: *** NOTE: Setting Integrated Backup Password to Device Password");
                        }

                        IntegratedBackupConfig.Instance.IntegratedBackupUser = IN_profile.Credentials.AgentProbeAccountUserName;
                        IN_profile.MachineBackupSettings.AdminUserName = IN_profile.Credentials.AgentProbeAccountUserName;
                        if (logger.IsInfoEnabled)
                        {
                            logger.Info("WriteUserNameAndPassword: *** NOTE: Setting Integrated Backup User Name to Device User Name.");
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("WriteUserNameAndPassword: *** ERROR Machine Backup Settings object in Profile object was null. Integrated Backup user name and password were not set.");
                    }
                }
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("WriteUserNameAndPassword: *** ERROR Failed to set user name and password for Integrated Backup. Error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// When UseProfileDestination is false, the destination path, user name and password are
        /// replaced with the device's backup share values. When it is true, the profile's own
        /// destination is kept. A null BackupShare throws on the first copy, so nothing is changed,
        /// and the error is logged.
        /// </summary>
        private void DeduceBackupDestination(Profile IN_profile)
        {
            try
            {
                if (IN_profile.MachineBackupSettings != null)
                {
                    bool useProfileDestination = Convert.ToBoolean(IN_profile.MachineBackupSettings.UseProfileDestination);

                    if (!useProfileDestination)
                    {
                        if (logger.IsInfoEnabled)
                        {
                            logger.InfoFormat("DeduceBackupDestination: *** NOTE We will use default profile share for integrated backup destination. Use profile destination: {0}", useProfileDestination);
                        }

                        // The three copies run in order. An exception partway through leaves the
                        // earlier fields already replaced.
                        IN_profile.MachineBackupSettings.Destination = IN_profile.BackupShare.BackupShareURL;
                        if (logger.IsInfoEnabled)
                        {
                            logger.Info("DeduceBackupDestination: *** NOTE: Setting Integrated Backup Destination to Device Default Network Share Path");
                        }

                        IN_profile.MachineBackupSettings.DestinationUserName = IN_profile.BackupShare.BackupShareAccountUserName;
                        if (logger.IsInfoEnabled)
                        {
                            logger.Info("DeduceBackupDestination: *** NOTE: Setting Integrated Backup Destination User Name to Device Default Backup Share Account Username.");
                        }

                        IN_profile.MachineBackupSettings.DestinationPassword = IN_profile.BackupShare.BackupShareAccountPassword;
                        if (logger.IsInfoEnabled)
                        {
                            logger.Info("DeduceBackupDestination: *** NOTE: Setting Integrated Backup Destination Password to Device Default Backup Share Access Password.");
                        }
                    }
                    else
                    {
                        if (logger.IsInfoEnabled)
                        {
                            logger.InfoFormat("DeduceBackupDestination: *** NOTE Will use configuration which is provided in the profile for integrated backup destination. Use profile destination: {0}", useProfileDestination);
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("DeduceBackupDestination: *** ERROR Machine Backup Settings object in Profile object was null. Integrated Backup Destination, destination user name and destination password were not set.");
                    }
                }
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("DeduceBackupDestination: *** ERROR Failed to set: Destination, Destination UserName and Destination Password for Integrated Backup. Error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies attributes from the items onto objectToSetValues. For each key, the property
        /// whose ProfileKeyAttribute name equals it receives a string: the decoded or raw single
        /// value, a comma-joined list for the sources keys, or an empty string otherwise. Keys
        /// without a matching property are logged and skipped. An exception stops the rest of the
        /// section, and fields set before it stay set. sectinoName appears only in log text.
        /// </summary>
        private void ProcessSingleValueItems(string sectinoName, SingleValueConfigItem[] singleValueItems, PropertyInfo[] propertyInfos, object objectToSetValues)
        {

            try
            {
                // Only these two exact, case-sensitive keys may carry several values.
                string sourcesString1 = "Profile.Sources";
                string sourcesString2 = "sources";
                logger.InfoFormat(" Processing section from XML: {0}", sectinoName);
                logger.InfoFormat(" -----------------------------------------------------");

                // Counts assignments across all items. At the end it is compared with the number
                // of properties on the target type.
                int setterLoopCounter = 0;

                foreach (SingleValueConfigItem singleValueItem in singleValueItems)
                {
                    logger.InfoFormat(" 	 -----------------------------------------------------------------");
                    logger.InfoFormat(" 	 Processing single value items for: " + ((ConfigItem)singleValueItem).getName());
                    logger.InfoFormat(" 	 -----------------------------------------------------------------");
                    // Each attribute is a key paired with a string array of values. A null list
                    // skips the item.
                    System.Collections.IList list = ((ConfigItem)singleValueItem).getAttributes();

                    if (list != null)
                    {
                        foreach (KeyValuePair<string, string[]> kv in list)
                        {

                            // The lookup is exact and case-sensitive on the attribute name.
                            PropertyInfo propertyInfoForKey = getPropertyForKey(propertyInfos, kv.Key.ToString());

                            if (propertyInfoForKey != null)
                            {
                                string[] values = kv.Value;

                                if (values.Length >= 0)
                                {
                                    string valuesString = string.Empty;

                                    if (values.Length == 1)
                                    {
                                        // Keys listed by the parse helper arrive base64 encoded.
                                        // If decoding throws, the raw text is stored instead, so
                                        // the property is still assigned.
                                        if (m_parseHelper.isKeyInBase64List(kv.Key.ToString()))
                                        {
                                            try
                                            {
                                                propertyInfoForKey.SetValue(objectToSetValues, Utility.Base64DecodeUTF8(values[0]), null);
                                            }
                                            catch
                                            {
                                                if (logger.IsErrorEnabled)
                                                {
                                                    logger.ErrorFormat("Base64Decode Parameter: *** ERROR Failed to base64Decode for key: {0}", kv.Key.ToString());
                                                    logger.Error("Base64Decode Parameter: *** ERROR Using raw undecoded value.");
                                                }
                                                propertyInfoForKey.SetValue(objectToSetValues, values[0], null);
                                            }
                                        }
                                        else
                                        {
                                            propertyInfoForKey.SetValue(objectToSetValues, values[0], null);
                                        }
                                    }
                                    else
                                    {
                                        // Multiple values are joined only for the sources keys, so
                                        // ["C:", "D:"] becomes "C:,D:" with no spaces. An empty
                                        // array, or several values under any other key, sets an
                                        // empty string.
                                        if (values.Length > 1 && (kv.Key.ToString().Equals(sourcesString1) || kv.Key.ToString().Equals(sourcesString2)))
                                        {
                                            for (int i = 0; i < values.Length; i++)
                                            {
                                                valuesString += values[i];
                                                if (i < (values.Length - 1))
                                                {
                                                    valuesString += ",";
                                                }
                                            }
                                            propertyInfoForKey.SetValue(objectToSetValues, valuesString, null);
                                        }
                                        else
                                        {
                                            propertyInfoForKey.SetValue(objectToSetValues, string.Empty, null);
                                        }

                                    }

                                    // The log line masks sensitive values. Empty values print as
                                    // empty quotes, and keys containing password, EncryptionKey or
                                    // secretAccessKey in any case print stars. The empty checks
                                    // come first, so values[0] is never read from an empty array.
                                    if (values.Length == 0)
                                    {
                                        logger.InfoFormat(" 	 Set single value item: \"\" for Key: {0}", kv.Key.ToString());
                                    }
                                    else if (string.IsNullOrEmpty(values[0]))
                                    {
                                        logger.InfoFormat(" 	 Set single value item: \"\" for Key: {0}", kv.Key.ToString());
                                    }
                                    else if (ContainsStringIgnoreCase(kv.Key.ToString(), "password", StringComparison.OrdinalIgnoreCase))
                                    {
                                        logger.InfoFormat(" 	 Set single value item: ******* for Key: {0}", kv.Key.ToString());
                                    }
                                    else if (ContainsStringIgnoreCase(kv.Key.ToString(), "EncryptionKey", StringComparison.OrdinalIgnoreCase))
                                    {
                                        logger.InfoFormat(" 	 Set single value item: ******* for Key: {0}", kv.Key.ToString());
                                    }
                                    else if (ContainsStringIgnoreCase(kv.Key.ToString(), "secretAccessKey", StringComparison.OrdinalIgnoreCase))
                                    {
                                        logger.InfoFormat(" 	 Set single value item: ******* for Key: {0}", kv.Key.ToString());
                                    }
                                    else if (values.Length == 1)
                                    {
                                        logger.InfoFormat(" 	 Set single value item: {0} for Key: {1}", values[0], kv.Key.ToString());
                                    }
                                    else
                                    {
                                        logger.InfoFormat(" 	 Set single value item: {0} for Key: {1}", valuesString, kv.Key.ToString());
                                    }

                                    // Counted once per assignment, so a key repeated across items
                                    // counts twice.
                                    setterLoopCounter++;
                                }
                                else if (values == null)
                                {
                                    if (logger.IsErrorEnabled)
                                    {
                                        logger.ErrorFormat(" ProcessSingleValueItems: *** ERROR Failed to get value for Key: {0} because values were null.", kv.Key.ToString());
                                    }
                                }
                                else
                                {
                                    if (logger.IsErrorEnabled)
                                    {
                                        logger.ErrorFormat(" ProcessSingleValueItems: *** ERROR Failed to get value for Key: {0} Only a single value is currently supported. Values: {1} ", kv.Key.ToString(), values.ToString());
                                    }
                                }
                            }
                            else
                            {
                                if (logger.IsErrorEnabled)
                                {
                                    logger.ErrorFormat(" ProcessSingleValueItems: *** ERROR Failed to return set method for Key: " + kv.Key.ToString());
                                }
                            }
                        }
                    }
                }

                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat(" 	 *** NOTE: For XML section: {0} we had to process: {1} setters and we processed: {2} setters ", sectinoName, propertyInfos.Length, setterLoopCounter);
                }

                // For example, a type with 12 properties and 9 assigned keys triggers a listing of
                // the keys that did not arrive. Repeated keys raise the count, and at 12 or more
                // the listing is skipped.
                if (propertyInfos.Length > setterLoopCounter)
                {
                    PrintSettersWhichWereNotUsed(propertyInfos, singleValueItems);
                }
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat(" ProcessSingleValueItems: *** ERROR : {0}", e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Lists each property whose ProfileKeyAttribute name occurs in none of the items'
        /// attribute keys, numbered from 1. Properties without the attribute, or with an empty
        /// name, are logged with an error text at info level instead.
        /// </summary>
        private void PrintSettersWhichWereNotUsed(PropertyInfo[] propertyInfos, SingleValueConfigItem[] singleValueItems)
        {
            try
            {
                logger.InfoFormat(" 	 *** NOTE: Starting to print setters which were not called. Data for these setters did not arrive from UI.");
                int notUsedCounter = 0;
                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    // Only attributes declared directly on the property are read, the same lookup
                    // getPropertyForKey uses.
                    ProfileKeyAttribute profileKeyAttribute = Attribute.GetCustomAttribute(propertyInfo, typeof(ProfileKeyAttribute), false) as ProfileKeyAttribute;


                    if (profileKeyAttribute != null && !String.IsNullOrEmpty(profileKeyAttribute.Name))
                    {
                        // Check if it was called
                        bool wasThisSetterCalled = false;
                        // The break below ends only the scan of one item's attributes; the
                        // remaining items are still checked.
                        foreach (SingleValueConfigItem singleValueItem in singleValueItems)
                        {
                            System.Collections.IList list = ((ConfigItem)singleValueItem).getAttributes();

                            // A null attribute list throws here and ends the listing through the
                            // catch.
                            foreach (KeyValuePair<string, string[]> kv in list)
                            {
                                // Exact, case-sensitive comparison, matching the rule
                                // getPropertyForKey applies when assigning.
                                if (profileKeyAttribute.Name.Equals(kv.Key.ToString()))
                                {
                                    wasThisSetterCalled = true;
                                    break;
                                }
                            }
                        }

                        if (!wasThisSetterCalled)
                        {
                            notUsedCounter++;
                            logger.InfoFormat(" 	 {0}: {1}", notUsedCounter, profileKeyAttribute.Name);
                        }
                    }
                    else
                    {
                        logger.InfoFormat(" 	 *** ERROR: profileKeyAttribute was null for Property Info: {0}", propertyInfo.Name);
                    }
                }

                logger.InfoFormat(" 	 *** NOTE: Finished printing setters which were not called.");
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat(" *** ERROR: Failed to print propety infos. Error: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Despite its name, case handling follows the comparison passed in; every call in this
        /// class passes OrdinalIgnoreCase. It returns false when either string is null or empty, so
        /// an empty pattern never matches.
        /// </summary>
        public bool ContainsStringIgnoreCase(string source, string toCheck, StringComparison comp)
        {
            if (string.IsNullOrEmpty(toCheck) || string.IsNullOrEmpty(source))
            {
                return false;
            }
            return source.IndexOf(toCheck, comp) >= 0;
        }

        /// <summary>
        /// Linear scan in the order GetProperties returns. The first property whose attribute name
        /// equals the key is used, and null means no match. The attribute is looked up again on
        /// every call.
        /// </summary>
        private PropertyInfo getPropertyForKey(PropertyInfo[] propertyInfos, string profileKey)
        {
            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                ProfileKeyAttribute profileKeyAttribute = Attribute.GetCustomAttribute(propertyInfo, typeof(ProfileKeyAttribute), false) as ProfileKeyAttribute;

                // Properties without the attribute can never be assigned, since a null attribute
                // skips them here.
                if (profileKeyAttribute != null && profileKeyAttribute.Name == profileKey)
                {
                    return propertyInfo;
                }
            }
            return null;
        }
    }
}
