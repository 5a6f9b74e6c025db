/*
 * Groups the sections of a backup profile as replaceable references, reports whether the required
 * sections are present, and compares two profiles section by section. Compare locks a per-instance
 * object, calls the Compare method of five sections in a fixed order, logs each section's verdict,
 * and returns true only when all five report equal. Any exception thrown during the comparison,
 * including one caused by a null section on this profile, is logged and turned into false.
 * Credentials and BackupShare take part in neither IsValid nor Compare.
 */
namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using dradaria.agent.framework;

    /// <summary>
    /// Holds the information for the profile that are used by the Backup Manager.
    /// </summary>
    public class Profile
    {
        #region Constructor & Destructor

        /// <summary>
        /// Profile constructor. Initializes the object to default values.
        /// </summary>
        public Profile()
        {
            // These explicit nulls match the CLR defaults; m_credentials and m_backupShare get the
            // same null default without being assigned.
            m_fileBackupSettings = null;
            m_recoveryPointStorage = null;
            m_machineBackupSettings = null;
            m_archiveConfiguration = null;
            m_preferences = null;
            // Created once per instance so that Compare calls on the same profile from different
            // threads run one at a time.
            compareLock = new object();
        }

        #endregion Constructor & Destructor

        #region External Properties
        public Preferences Preferences
        {
            get
            {
                return m_preferences;
            }
            set
            {
                m_preferences = value;
            }
        }

        public FileBackupSettings FileBackupSettings
        {
            get
            {
                return m_fileBackupSettings;
            }
            set
            {
                m_fileBackupSettings = value;
            }
        }

        public ArchiveConfiguration ArchiveConfiguration
        {
            get
            {
                return m_archiveConfiguration;
            }
            set
            {
                m_archiveConfiguration = value;
            }
        }

        public RecoveryPointStorage RecoveryPointStorage
        {
            get
            {
                return m_recoveryPointStorage;
            }
            set
            {
                m_recoveryPointStorage = value;
            }
        }

        public MachineBackupSettings MachineBackupSettings
        {
            get
            {
                return m_machineBackupSettings;
            }
            set
            {
                m_machineBackupSettings = value;
            }
        }

        public Credentials Credentials
        {
            get
            {
                return m_credentials;
            }
            set
            {
                m_credentials = value;
            }
        }

        public BackupShare BackupShare
        {
            get
            {
                return m_backupShare;
            }
            set
            {
                m_backupShare = value;
            }
        }
        #endregion External Properties

        #region Helper Methods

        /// <summary>
        /// Returns true if the profile contains the minimum information to run the Backup
        /// Manager: File Backup Settings, Recovery Points Storage and Machine Backup Settings.
        /// </summary>
        /// <returns>True if the profile contains the minimum information to run the Backup Manager. False otherwise
        /// </returns>
        public bool IsValid()
        {
            // ArchiveConfiguration and Preferences are not required here, yet Compare calls into
            // both, so a profile that passes this check can still make Compare throw and return
            // false.
            if ((m_fileBackupSettings != null) && (m_recoveryPointStorage != null) && (m_machineBackupSettings != null))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares a profile object to this one. 
        /// </summary>
        /// <param name="IN_profile">Profile to compare it to.</param>
        /// <returns>True if they are identical, false otherwise.</returns>
        public bool Compare(Profile IN_profile, AgentLog logger)
        {
            // Only this instance's lock is taken; the profile passed in is not locked, and
            // comparing A with B and B with A on two threads takes two different locks.
            lock (this.compareLock)
            {
                try
                {
                    // The start and end banners use Info without checking IsInfoEnabled, unlike
                    // the per-section lines, which check it.
                    if (logger != null)
                    {
                        logger.Info(" Starting to compare profiles.");
                        logger.Info(" ------------------------------");
                    }
                    //
                    // Compare File Backup Setting
                    // -----------------------------
                    bool result_fileBackupSettings = this.FileBackupSettings.Compare(IN_profile.FileBackupSettings, logger);
                    if ((logger != null) && logger.IsInfoEnabled) logger.InfoFormat(" COMPARED File Backup Settings sections. Sections are equal: {0}", result_fileBackupSettings);

                    //
                    // Compare Recovery Point Storage
                    // -------------------------------
                    bool result_recoveryPointStorage = this.RecoveryPointStorage.Compare(IN_profile.RecoveryPointStorage, logger);
                    if ((logger != null) && logger.IsInfoEnabled) logger.InfoFormat(" COMPARED Recovery Point Storage sections. Sections are equal: {0}", result_recoveryPointStorage);

                    //
                    // Compare Machine Backup settings
                    // -------------------------------
                    bool result_machineBackupSettings = this.MachineBackupSettings.Compare(IN_profile.MachineBackupSettings, logger);
                    if ((logger != null) && logger.IsInfoEnabled) logger.InfoFormat(" COMPARED Machine Backup Settings sections. Sections are equal: {0}", result_machineBackupSettings);

                    //
                    // Compare Archive & Rules
                    // -------------------------------
                    bool result_archiveConfiguration = this.ArchiveConfiguration.Compare(IN_profile.ArchiveConfiguration, logger);
                    if ((logger != null) && logger.IsInfoEnabled) logger.InfoFormat(" COMPARED Policies and Rules sections. Sections are equal: {0}", result_archiveConfiguration);

                    //
                    // Compare Preferences
                    // -------------------------------
                    bool result_preferences = this.Preferences.Compare(IN_profile.Preferences, logger);
                    if ((logger != null) && logger.IsInfoEnabled) logger.InfoFormat(" COMPARED Preferences sections. Sections are equal: {0}", result_preferences);

                    // All five section comparisons have already run by this point, so an early
                    // mismatch does not stop later sections from logging their own differences.
                    if (result_fileBackupSettings == true &&
                        result_recoveryPointStorage == true &&
                        result_machineBackupSettings == true &&
                        result_archiveConfiguration == true &&
                        result_preferences == true)
                    {
                        if (logger != null)
                        {
                            logger.Info(" Finished comparing profiles. Profiles are *** IDENTICAL *** .");
                            logger.Info(" --------------------------------------------------------------");
                        }
                        return true;
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.Info(" Finished comparing profiles. Profiles are *** DIFFERENT *** .");
                            logger.Info(" --------------------------------------------------------------");
                        }
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    if ((logger != null) && logger.IsErrorEnabled)
                    {
                        // A null IN_profile, or a null section on this profile, reaches here as a
                        // NullReferenceException. A null section on IN_profile alone does not,
                        // because FileBackupSettings.Compare returns false for a null argument.
                        // Only the exception message is logged.
                        logger.ErrorFormat(" *** ERROR: Failed to compare profile objects. Error: {0}", ex.Message);
                    }
                }
                // Reached only after a caught exception, since both branches above return
                // directly.
                return false;
            }
        }
        #endregion Helper Methods

        #region Class Variables

        private FileBackupSettings m_fileBackupSettings;
        private RecoveryPointStorage m_recoveryPointStorage;
        private MachineBackupSettings m_machineBackupSettings;
        private ArchiveConfiguration m_archiveConfiguration;
        private Credentials m_credentials;
        private BackupShare m_backupShare;
        private Preferences m_preferences;
        private object compareLock;
        #endregion Class Variables
    }
}
