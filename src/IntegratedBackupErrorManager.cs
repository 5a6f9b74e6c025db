namespace dradaria.agent.IntegratedBackupMaintenance
{
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// Holds the current error of each action (keyed by the action's name); setting one logs it.
    /// </summary>
    public class IntegratedBackupErrorManager
    {
        private static readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(IntegratedBackupErrorManager)));
        private static readonly IntegratedBackupErrorManager instance = new IntegratedBackupErrorManager();
        private readonly Dictionary<string, string> m_errors = new Dictionary<string, string>();

        private IntegratedBackupErrorManager()
        {
        }

        public static IntegratedBackupErrorManager Instance => instance;

        public void SetErrorMessage(string action, string message)
        {
            lock (m_errors)
            {
                m_errors[action] = message;
            }
            if (Logger.IsErrorEnabled) Logger.ErrorFormat("{0} error: {1}", action, message);
        }

        public void ClearError(string action)
        {
            lock (m_errors)
            {
                m_errors.Remove(action);
            }
        }

        /// <summary>
        /// The current error of the action, null when it has none.
        /// </summary>
        public string GetErrorMessage(string action)
        {
            lock (m_errors)
            {
                return m_errors.TryGetValue(action, out string message) ? message : null;
            }
        }
    }
}
