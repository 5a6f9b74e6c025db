/*
 * Holds the machine backup part of a profile as plain strings, each property tagged with the
 * ProfileKey it is filled from, and tells whether a received copy matches the current one. The
 * constructor records the eleven key names in a fixed order through four Populate helpers, one per
 * section. Compare walks the same eleven fields without stopping early, so one call logs every
 * difference through KeyBase.LogMatchFailedError, while the two password fields log only a note.
 * Nothing here parses or checks the values; the setters store whatever string they are given, null
 * included.
 */
namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// Machine (volume) backup part of the profile: sources, schedule start, admin account and
    /// destination. Every value is kept as the raw string and compared as text.
    /// </summary>
    public class MachineBackupSettings : KeyBase
    {
        /// <summary>
        /// Filled by the Populate methods in the order sources, schedule, admin, destination.
        /// The list is not read anywhere in this class.
        /// </summary>
        private List<string> machineBackupSettingsKeys;

        /// <summary>
        /// The four Populate calls run in section order, so the key list ends with 11 names: 2 for
        /// sources, 2 for schedule, 3 for admin and 4 for destination.
        /// </summary>
        public MachineBackupSettings()
        {
            machineBackupSettingsKeys = new List<string>();

            // Reordering these calls reorders the key list only; the properties and Compare do not
            // depend on it.
            PopulateSources();
            PopulateScheduleSettings();
            PopulateAdminSettings();
            PopulateDestinationSettings();
        }

        #region Sources

        /// <summary>
        /// Both source fields start as null until the reader sets them; in Compare two nulls count
        /// as equal, but null against an empty string counts as a difference.
        /// </summary>
        private String m_sources;
        private String m_backupVolumesFullMachine;

        /// <summary>
        /// Profile.Sources
        /// Profile.BackupVolumes.fullMachine
        /// </summary>
        private void PopulateSources()
        {
            // Each name added here is the same text as the ProfileKey attribute on the matching
            // property below; changing one without the other leaves the list and the attribute out
            // of step.
            machineBackupSettingsKeys.Add("Profile.Sources");
            machineBackupSettingsKeys.Add("Profile.BackupVolumes.fullMachine");
        }

        /// <summary>
        /// Several source values are joined with commas by the reader, e.g. "C:,D:".
        /// </summary>
        [ProfileKey("Profile.Sources")]
        public String Sources
        {
            get { return m_sources; }
            set { m_sources = value; }
        }
        [ProfileKey("Profile.BackupVolumes.fullMachine")]
        public String BackupVolumesFullMachine
        {
            get { return m_backupVolumesFullMachine; }
            set { m_backupVolumesFullMachine = value; }
        }

        #endregion Sources

        #region Schedule

        /// <summary>
        /// These hold raw text, so Compare treats "true" and "True" as different values even if
        /// both mean the same flag.
        /// </summary>
        private String m_useInstallDate;
        private String m_backupStartDate;

        /// <summary>
        /// Profile.Schedule.useInstallDate
        /// Profile.Schedule.startDate
        /// </summary>
        private void PopulateScheduleSettings()
        {
            machineBackupSettingsKeys.Add("Profile.Schedule.useInstallDate");
            machineBackupSettingsKeys.Add("Profile.Schedule.startDate");
        }
        [ProfileKey("Profile.Schedule.useInstallDate")]
        public String UseInstallDate
        {
            get { return m_useInstallDate; }
            set { m_useInstallDate = value; }
        }
        /// <summary>
        /// The start date is kept and compared as the received string, not as a DateTime, so any
        /// change in its formatting counts as a difference.
        /// </summary>
        [ProfileKey("Profile.Schedule.startDate")]
        public String BackupStartDate
        {
            get { return m_backupStartDate; }
            set { m_backupStartDate = value; }
        }

        #endregion Schedule

        #region Admin

        /// <summary>
        /// The admin password is stored as given; Compare never writes it to the log, unlike the
        /// user name beside it.
        /// </summary>
        private String m_useProfileCredentials;
        private String m_adminUserName;
        private String m_adminPassword;

        /// <summary>
        /// Profile.Admin.useProfileCredentials
        /// Profile.Admin.userName
        /// Profile.Admin.password
        /// </summary>
        private void PopulateAdminSettings()
        {
            machineBackupSettingsKeys.Add("Profile.Admin.useProfileCredentials");
            machineBackupSettingsKeys.Add("Profile.Admin.userName");
            machineBackupSettingsKeys.Add("Profile.Admin.password");
        }
        /// <summary>
        /// A flag kept as text, compared like every other field.
        /// </summary>
        [ProfileKey("Profile.Admin.useProfileCredentials")]
        public String UseProfileCredentials
        {
            get { return m_useProfileCredentials; }
            set { m_useProfileCredentials = value; }
        }
        [ProfileKey("Profile.Admin.userName")]
        public String AdminUserName
        {
            get { return m_adminUserName; }
            set { m_adminUserName = value; }
        }
        [ProfileKey("Profile.Admin.password")]
        public String AdminPassword
        {
            get { return m_adminPassword; }
            set { m_adminPassword = value; }
        }

        #endregion Admin

        #region Destination

        /// <summary>
        /// The destination password is handled like the admin password: compared, but never logged
        /// with its value.
        /// </summary>
        private String m_useProfileDestination;
        private String m_destination;
        private String m_destinationUserName;
        private String m_destinationPassword;

        /// <summary>
        /// Profile.Destination.useProfileDestination
        /// Profile.Destination.path
        /// Profile.Destination.userName
        /// Profile.Destination.password
        /// </summary>
        private void PopulateDestinationSettings()
        {
            machineBackupSettingsKeys.Add("Profile.Destination.useProfileDestination");
            machineBackupSettingsKeys.Add("Profile.Destination.path");
            machineBackupSettingsKeys.Add("Profile.Destination.userName");
            machineBackupSettingsKeys.Add("Profile.Destination.password");
        }
        /// <summary>
        /// A flag kept as text, compared like every other field.
        /// </summary>
        [ProfileKey("Profile.Destination.useProfileDestination")]
        public String UseProfileDestination
        {
            get { return m_useProfileDestination; }
            set { m_useProfileDestination = value; }
        }
        [ProfileKey("Profile.Destination.path")]
        public String Destination
        {
            get { return m_destination; }
            set { m_destination = value; }
        }
        [ProfileKey("Profile.Destination.userName")]
        public String DestinationUserName
        {
            get { return m_destinationUserName; }
            set { m_destinationUserName = value; }
        }
        [ProfileKey("Profile.Destination.password")]
        public String DestinationPassword
        {
            get { return m_destinationPassword; }
            set { m_destinationPassword = value; }
        }

        #endregion Destination

        /// <summary>
        /// Returns false for a null argument without logging anything. Otherwise every field is
        /// checked and each mismatch is logged; the passwords log only a note without values.
        /// </summary>
        public bool Compare(MachineBackupSettings IN_machineBackupSettings, AgentLog logger)
        {
            if (IN_machineBackupSettings == null)
            {
                return false;
            }
            // result starts true and, once it is false, stays false.
            bool result = true;
            // resultReturned holds the outcome of the current field only and is overwritten by
            // each check.
            bool resultReturned = true;

            // String == compares by value and case-sensitively, so a source list of "C:,D:"
            // against "D:,C:" is a mismatch: the join order of the reader matters.
            resultReturned = (this.Sources == IN_machineBackupSettings.Sources);
            // No check returns early, so every later field is still compared and logged after the
            // first mismatch.
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                // Null values are passed on as they are; LogMatchFailedError formats them as empty
                // text inside the brackets.
                LogMatchFailedError("Sources", this.Sources, IN_machineBackupSettings.Sources, logger);
            }
            resultReturned = (this.BackupVolumesFullMachine == IN_machineBackupSettings.BackupVolumesFullMachine);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("BackupVolumesFullMachine", this.BackupVolumesFullMachine, IN_machineBackupSettings.BackupVolumesFullMachine, logger);
            }
            resultReturned = (this.UseInstallDate == IN_machineBackupSettings.UseInstallDate);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("UseInstallDate", this.UseInstallDate, IN_machineBackupSettings.UseInstallDate, logger);
            }
            resultReturned = (this.BackupStartDate == IN_machineBackupSettings.BackupStartDate);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("BackupStartDate", this.BackupStartDate, IN_machineBackupSettings.BackupStartDate, logger);
            }
            // From here the admin section is checked in the order of its properties: the flag, the
            // user name, then the password.
            resultReturned = (this.UseProfileCredentials == IN_machineBackupSettings.UseProfileCredentials);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("UseProfileCredentials", this.UseProfileCredentials, IN_machineBackupSettings.UseProfileCredentials, logger);
            }
            resultReturned = (this.AdminUserName == IN_machineBackupSettings.AdminUserName);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("AdminUserName", this.AdminUserName, IN_machineBackupSettings.AdminUserName, logger);
            }
            // The same ordinal rule applies here, so an empty received password against a null
            // current one also makes the result false.
            resultReturned = (this.AdminPassword == IN_machineBackupSettings.AdminPassword);
            result = (!result) ? false : resultReturned;
            // Secret field: only a note without the values is logged. The mismatch still counts.
            if ((!resultReturned) && (logger != null) && (logger.IsInfoEnabled)) logger.InfoFormat(" *** NOTE: Different value in profile. Admin Password is different.");
            // From here the destination section is checked: the flag, the path, the user name,
            // then the password.
            resultReturned = (this.UseProfileDestination == IN_machineBackupSettings.UseProfileDestination);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("UseProfileDestination", this.UseProfileDestination, IN_machineBackupSettings.UseProfileDestination, logger);
            }
            // The path is compared as text, so a trailing separator or a different letter case in
            // the received path counts as a change.
            resultReturned = (this.Destination == IN_machineBackupSettings.Destination);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("Destination", this.Destination, IN_machineBackupSettings.Destination, logger);
            }
            resultReturned = (this.DestinationUserName == IN_machineBackupSettings.DestinationUserName);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("DestinationUserName", this.DestinationUserName, IN_machineBackupSettings.DestinationUserName, logger);
            }
            // This is the last of the eleven fields; its mismatch is noted without values, like
            // the admin password.
            resultReturned = (this.DestinationPassword == IN_machineBackupSettings.DestinationPassword);
            result = (!result) ? false : resultReturned;
            // Secret field: only a note without the values is logged. The mismatch still counts.
            if ((!resultReturned) && (logger != null) && (logger.IsInfoEnabled)) logger.InfoFormat(" *** NOTE: Different value in profile. Destination Password is different.");

            // True only when all eleven fields match; the key list plays no part in the result.
            return result;
        }

    }
}
