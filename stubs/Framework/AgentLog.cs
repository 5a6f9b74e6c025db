// Stand-in for the device agent framework's logger: a thin wrapper that hands every call on to log4net.
namespace dradaria.agent.framework
{
    using System;
    using log4net;
    using log4net.Core;

    /// <summary>
    /// Wraps a log4net logger with the agent's logging surface. Trace goes to log4net's Trace level.
    /// </summary>
    public class AgentLog
    {
        private readonly ILog m_log;

        public AgentLog(ILog log)
        {
            m_log = log;
        }

        /// <summary>
        /// The two extra arguments are not used by this module's callers (always null).
        /// </summary>
        public AgentLog(ILog log, object x, object y) : this(log)
        {
        }

        #region Levels
        public bool IsDebugEnabled => m_log.IsDebugEnabled;
        public bool IsInfoEnabled => m_log.IsInfoEnabled;
        public bool IsWarnEnabled => m_log.IsWarnEnabled;
        public bool IsErrorEnabled => m_log.IsErrorEnabled;
        #endregion

        #region Messages
        public void Debug(string message) { m_log.Debug(message); }
        public void Info(string message) { m_log.Info(message); }
        public void Warn(string message) { m_log.Warn(message); }
        public void Error(string message) { m_log.Error(message); }
        public void Error(string message, Exception ex) { m_log.Error(message, ex); }
        public void DebugFormat(string format, params object[] args) { m_log.DebugFormat(format, args); }
        public void InfoFormat(string format, params object[] args) { m_log.InfoFormat(format, args); }
        public void WarnFormat(string format, params object[] args) { m_log.WarnFormat(format, args); }
        public void ErrorFormat(string format, params object[] args) { m_log.ErrorFormat(format, args); }

        public void Trace(string message)
        {
            m_log.Logger.Log(typeof(AgentLog), Level.Trace, message, null);
        }

        public void TraceFormat(string format, params object[] args)
        {
            if (m_log.Logger.IsEnabledFor(Level.Trace))
            {
                Trace(string.Format(format, args));
            }
        }

        /// <summary>
        /// A message meant for the agent's global log; here it is an Info message.
        /// </summary>
        public void GlobalTrace(string message) { m_log.Info(message); }
        #endregion
    }
}
