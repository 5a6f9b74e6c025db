/*
 * Exposes agent settings kept in IntegratedBackupConfig.xml under ../config through one shared
 * instance, which loads them once when its private constructor runs. Fields marked
 * ConfigurationItem are the stored settings. Most property setters call base.Save() only when the
 * new value differs, so assigning the same value again causes no write. The last new-installation
 * time is handled apart from the others: it has no ConfigurationItem mark, has its own lock
 * object, and IsNewInstallationInfoAvailable compares it against a caller's last scan time. A few
 * members are public fields or have setters that do not save, so their changes reach the file only
 * through some other Save call.
 */
namespace dradaria.agent.IntegratedBackupMaintenance
{
    using dradaria.agent.framework.Configuration;
    using dradaria.agent.framework.wmi.common;
    using System;
    using System.Security.Cryptography;

    [ConfigurationFile("IntegratedBackupConfig.xml", "../config")]
    public class IntegratedBackupConfig : ConfigurationFile
    {
        /// <summary>
        /// TriState starts at UnknownState, so a setting that was never set can be told apart from
        /// an explicit on or off.
        /// </summary>
        [ConfigurationItem]
        private TriState enabled = TriState.UnknownState;
        [ConfigurationItem(true, new int[] { 0, 0, 0, 0 }, DataProtectionScope.LocalMachine)]
        private string integratedBackupUser;
        [ConfigurationItem(true, new int[] { 0, 0, 0, 0 }, DataProtectionScope.LocalMachine)]
        private string integratedBackupPassword;
        [ConfigurationItem]
        private bool frozen;
        [ConfigurationItem]
        private uint minimumDiskRequiredInMB = 600;
        [ConfigurationItem]
        private DateTime? frozenDateTime = null;
        [ConfigurationItem]
        private string backupManageVersionExpectedByNCentral;
        [ConfigurationItem]
        private IntegratedBackupMaint.IntegratedBackupInstallationStatus installationStatus;
        /// <summary>
        /// Lock shared by the LastNewInstallationInfoAvailableTime accessors and
        /// IsNewInstallationInfoAvailable. A nullable DateTime is not written atomically, so the
        /// lock keeps a read on one thread from overlapping a write on another.
        /// </summary>
        private object lockLastNewInstallationInfoAvailableTime = new object();
        private DateTime? lastNewInstallationInfoAvailableTime;
        [ConfigurationItem]
        private DateTime? rebootPendingTime = null;
        [ConfigurationItem]
        private bool allowUpgrade;
        [ConfigurationItem]
        private bool backupNow;
        [ConfigurationItem]
        private IntegratedBackupDownloadValidator.LicenseType licenseType;
        /// <summary>
        /// Field initializers run before the constructor body, so this architecture-based default
        /// is set first and Load may then replace it. The default is 0x80 (128) on a 64-bit OS and
        /// 0x200 (512) otherwise.
        /// </summary>
        [ConfigurationItem]
        private uint minimumRAM = (WMIHelper.GetOSArchitecture() == WMIHelper.OSArchitecture._64Bit) ? ((uint) 0x80) : ((uint) 0x200);
        /// <summary>
        /// The three default lists each hold eight comma-separated entries. Read side by side,
        /// Downloading goes with 3 and WARN, and ApplyLicense with 12 and FAILED, while every other
        /// type has 0 and WARN.
        /// </summary>
        [ConfigurationItem]
        public string ErrorMessageTypes = "Downloading,InitialValidation,Installing,Uninstalling,ApplyingConfig,ApplyLicense,ApplyBranding,CheckingReboot";
        [ConfigurationItem]
        public string ErrorMessageThresholdByHours = "3,0,0,0,0,12,0,0";
        [ConfigurationItem]
        public string ErrorMessageThresholdState = "WARN,WARN,WARN,WARN,WARN,FAILED,WARN,WARN";
        /// <summary>
        /// A comma-separated list exposed only through the read-only UpgradeSupportedVersions
        /// property, so within this class it changes only through Load.
        /// </summary>
        [ConfigurationItem]
        private string upgradeSupportedVersions = "15.0.575,16.0.1128";
        [ConfigurationItem]
        private string appliedLicenseVersion = "";
        [ConfigurationItem]
        private string installedComponentVersion = "0.0.0.0";
        [ConfigurationItem]
        public bool EnabledReadOnly;
        [ConfigurationItem]
        public bool fakeInstallMode;
        [ConfigurationItem]
        private IntegratedBackupDownloadValidator.LicenseType appliedLicenseType;
        [ConfigurationItem]
        public bool IsProfileApplied;
        [ConfigurationItem]
        private bool d2d17BrandingHasBeenApplied;
        /// <summary>
        /// Built during type initialization; the private constructor calls Load, so every user of
        /// Instance sees the values read at that moment plus any later in-memory changes.
        /// </summary>
        private static readonly IntegratedBackupConfig instance = new IntegratedBackupConfig();

        private IntegratedBackupConfig()
        {
            this.Load();
        }

        /// <summary>
        /// Returns true only when a time has been recorded and it is strictly later than
        /// LastScanTime. With a stored time of 10:05, a scan at 10:00 gives true, a scan at 10:05
        /// gives false, and with nothing recorded the result is false for any scan time.
        /// </summary>
        public bool IsNewInstallationInfoAvailable(DateTime LastScanTime)
        {
            lock (this.lockLastNewInstallationInfoAvailableTime)
            {
                if (!this.lastNewInstallationInfoAvailableTime.HasValue)
                {
                    return false;
                }
                return (this.lastNewInstallationInfoAvailableTime.Value > LastScanTime);
            }
        }

        /// <summary>
        /// Like most setters here, this one calls base.Save() only when the value changes, so
        /// assigning the current value again costs no write.
        /// </summary>
        public bool AllowUpgrade
        {
            get =>
                this.allowUpgrade;
            set
            {
                if (value != this.allowUpgrade)
                {
                    this.allowUpgrade = value;
                    base.Save();
                }
            }
        }

        /// <summary>
        /// Unlike the other settings, this setter and the AppliedLicenseType setter do not call
        /// Save, so a new value stays in memory until some other Save call.
        /// </summary>
        public string AppliedLicenseVersion
        {
            get =>
                this.appliedLicenseVersion;
            set =>
                this.appliedLicenseVersion = value;
        }

        public IntegratedBackupDownloadValidator.LicenseType AppliedLicenseType
        {
            get =>
                this.appliedLicenseType;
            set =>
                this.appliedLicenseType = value;
        }

        public bool BackupNow
        {
            get =>
                this.backupNow;
            set
            {
                if (value != this.backupNow)
                {
                    this.backupNow = value;
                    base.Save();
                }
            }
        }

        public string BackupManageVersionExpectedByNCentral
        {
            get =>
                this.backupManageVersionExpectedByNCentral;
            set
            {
                if (value != this.backupManageVersionExpectedByNCentral)
                {
                    this.backupManageVersionExpectedByNCentral = value;
                    base.Save();
                }
            }
        }

        public TriState Enabled
        {
            get =>
                this.enabled;
            set
            {
                if (value != this.enabled)
                {
                    this.enabled = value;
                    base.Save();
                }
            }
        }

        public bool Frozen
        {
            get =>
                this.frozen;
            set
            {
                if (value != this.frozen)
                {
                    this.frozen = value;
                    base.Save();
                }
            }
        }

        /// <summary>
        /// Saves on every assignment, even when the new value equals the current one.
        /// </summary>
        public DateTime? FrozenDateTime
        {
            get =>
                this.frozenDateTime;
            set
            {
                this.frozenDateTime = value;
                base.Save();
            }
        }

        /// <summary>
        /// String != compares by value and ordinally, so "1.0" and "1.0.0" count as different and
        /// cause a save.
        /// </summary>
        public string InstalledComponentVersion
        {
            get =>
                this.installedComponentVersion;
            set
            {
                if (this.installedComponentVersion != value)
                {
                    this.installedComponentVersion = value;
                    base.Save();
                }
            }
        }

        public IntegratedBackupMaint.IntegratedBackupInstallationStatus InstallationStatus
        {
            get =>
                this.installationStatus;
            set
            {
                if (value != this.installationStatus)
                {
                    this.installationStatus = value;
                    base.Save();
                }
            }
        }

        public string IntegratedBackupPassword
        {
            get =>
                this.integratedBackupPassword;
            set
            {
                if (value != this.integratedBackupPassword)
                {
                    this.integratedBackupPassword = value;
                    base.Save();
                }
            }
        }

        public string IntegratedBackupUser
        {
            get =>
                this.integratedBackupUser;
            set
            {
                if (value != this.integratedBackupUser)
                {
                    this.integratedBackupUser = value;
                    base.Save();
                }
            }
        }

        public IntegratedBackupDownloadValidator.LicenseType LicenseType
        {
            get =>
                this.licenseType;
            set
            {
                if (value != this.licenseType)
                {
                    this.licenseType = value;
                    base.Save();
                }
            }
        }

        /// <summary>
        /// Held in memory only, so it starts empty after each restart.
        /// </summary>
        public DateTime? LastNewInstallationInfoAvailableTime
        {
            // Setting this to null makes IsNewInstallationInfoAvailable return false for any scan
            // time; setting it to a later time makes earlier scan times report new info.
            get
            {
                lock (this.lockLastNewInstallationInfoAvailableTime)
                {
                    return this.lastNewInstallationInfoAvailableTime;
                }
            }
            set
            {
                lock (this.lockLastNewInstallationInfoAvailableTime)
                {
                    this.lastNewInstallationInfoAvailableTime = value;
                }
            }
        }

        public uint MinimumDiskRequiredInMB
        {
            get =>
                this.minimumDiskRequiredInMB;
            set
            {
                if (value != this.minimumDiskRequiredInMB)
                {
                    this.minimumDiskRequiredInMB = value;
                    base.Save();
                }
            }
        }

        public uint MinimumRAM
        {
            get =>
                this.minimumRAM;
            set
            {
                if (value != this.minimumRAM)
                {
                    this.minimumRAM = value;
                    base.Save();
                }
            }
        }

        public DateTime? RebootPendingTime
        {
            get =>
                this.rebootPendingTime;
            set
            {
                // Saves when the value moves between two different times or between set and unset.
                // Null to null, or 09:00 to 09:00, writes nothing. 09:00 to null, or null to
                // 09:00, saves through the HasValue test. 09:00 to 10:00 saves through the first
                // test, where a time compared with a null current value counts as unequal.
                if (((value != null) && (value.GetValueOrDefault() != this.rebootPendingTime)) || (((DateTime?) value).HasValue != ((DateTime?) this.rebootPendingTime).HasValue))
                {
                    this.rebootPendingTime = value;
                    base.Save();
                }
            }
        }

        /// <summary>
        /// There is no setter, so callers cannot change the supported-versions list at runtime
        /// through this class.
        /// </summary>
        public string UpgradeSupportedVersions =>
            this.upgradeSupportedVersions;

        /// <summary>
        /// Returns the single instance created at type initialization; with no public constructor,
        /// no second copy with its own state can be made.
        /// </summary>
        public static IntegratedBackupConfig Instance =>
            instance;

        /// <summary>
        /// Follows the same save-on-change rule as the other boolean settings.
        /// </summary>
        public bool D2D17BrandingHasBeenApplied
        {
            get =>
                this.d2d17BrandingHasBeenApplied;
            set
            {
                if (value != this.d2d17BrandingHasBeenApplied)
                {
                    this.d2d17BrandingHasBeenApplied = value;
                    base.Save();
                }
            }
        }
    }
}
