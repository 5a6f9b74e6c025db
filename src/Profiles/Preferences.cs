namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using dradaria.agent.framework;

    /// <summary>
    /// User preferences of the profile. The reader sets TrayMonitorNotification directly from the
    /// top-level profile element, so the property carries no ProfileKey.
    /// </summary>
    public class Preferences : KeyBase
    {
        public Preferences()
        {
        }

        private String m_trayMonitorNotification;

        public String TrayMonitorNotification
        {
            get { return m_trayMonitorNotification; }
            set { m_trayMonitorNotification = value; }
        }

        /// <summary>
        /// Returns false for a null argument without logging anything. Otherwise the value is
        /// compared as text and a mismatch is logged.
        /// </summary>
        public bool Compare(Preferences IN_preferences, AgentLog logger)
        {
            if (IN_preferences == null)
            {
                return false;
            }
            bool result = true;
            bool resultReturned = true;

            resultReturned = (this.TrayMonitorNotification == IN_preferences.TrayMonitorNotification);
            result = (!result) ? false : resultReturned;
            if (!resultReturned)
            {
                LogMatchFailedError("TrayMonitorNotification", this.TrayMonitorNotification, IN_preferences.TrayMonitorNotification, logger);
            }

            return result;
        }

    }
}
