namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using dradaria.agent.framework;

    /// <summary>
    /// Base of the profile sections that can be compared. Holds the shared logging of a field
    /// whose value differs between the current and the received profile.
    /// </summary>
    public abstract class KeyBase
    {
        /// <summary>
        /// Logs the name and both values of a field that differs. Nothing is logged when the
        /// logger is null or Info is disabled. Secret fields must not be passed here, since the
        /// values are written as they are.
        /// </summary>
        protected void LogMatchFailedError(string name, string mine, string theirs, AgentLog logger)
        {
            if ((logger != null) && (logger.IsInfoEnabled))
            {
                logger.InfoFormat(" *** NOTE: Different value in profile for {0}. Current: [{1}] Received: [{2}]", name, mine, theirs);
            }
        }
    }
}
