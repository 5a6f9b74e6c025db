// Stand-in for the device agent framework's host services: the agent's status, the launch levels,
// the config value dispatcher and the process launcher.
namespace dradaria.agent.framework
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;

    public enum AgentStatus
    {
        AGENT_RUNNING,
        AGENT_SUSPENDED
    }

    public enum GenericLaunchLevel
    {
        ProcessIsDisposable
    }

    /// <summary>
    /// The agent's run state. The stand-in agent is always running.
    /// </summary>
    public class StatusMachine
    {
        public static StatusMachine Instance { get; } = new StatusMachine();

        public AgentStatus Status { get; } = AgentStatus.AGENT_RUNNING;
    }

    /// <summary>
    /// Hands the config values the central server sends to whoever registered for their key.
    /// </summary>
    public static class AgentConfigManager
    {
        private static readonly Dictionary<string, List<Action<string, string>>> m_handlers = new Dictionary<string, List<Action<string, string>>>();

        public static void RegisterForConfigValue(string key, Action<string, string> handler)
        {
            lock (m_handlers)
            {
                if (!m_handlers.TryGetValue(key, out List<Action<string, string>> list))
                {
                    m_handlers[key] = list = new List<Action<string, string>>();
                }
                if (!list.Contains(handler))
                {
                    list.Add(handler);
                }
            }
        }

        public static void NotifyConfigValue(string key, string value, object source)
        {
            Action<string, string>[] handlers;
            lock (m_handlers)
            {
                if (!m_handlers.TryGetValue(key, out List<Action<string, string>> list))
                {
                    return;
                }
                handlers = list.ToArray();
            }
            foreach (Action<string, string> handler in handlers)
            {
                handler(key, value);
            }
        }
    }

    /// <summary>
    /// Starts a process, waits up to the timeout and kills it past that.
    /// </summary>
    public class ProcessLauncher
    {
        public class ProcessExecutionResult
        {
            public int ExitCode;
        }

        public ProcessExecutionResult LaunchProcess(string exe, string args, int timeoutSeconds, AgentLog logger)
        {
            ProcessStartInfo psi = new ProcessStartInfo(ResolvePath(exe), args);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            using (Process process = Process.Start(psi))
            {
                if (!process.WaitForExit(timeoutSeconds * 1000))
                {
                    if (logger != null && logger.IsWarnEnabled) logger.WarnFormat("LaunchProcess: {0} outlived {1} s, killing it.", exe, timeoutSeconds);
                    process.Kill();
                    process.WaitForExit();
                }
                return new ProcessExecutionResult { ExitCode = process.ExitCode };
            }
        }

        /// <summary>
        /// Windows paths ignore case; callers may hand a lowercased path, so each missing part is
        /// looked up among its folder's entries without regard to case.
        /// </summary>
        private static string ResolvePath(string path)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            if (File.Exists(path) || !Path.IsPathRooted(path))
            {
                return path;
            }
            string resolved = Path.GetPathRoot(path);
            foreach (string part in path.Substring(resolved.Length).Split(Path.DirectorySeparatorChar))
            {
                string next = Path.Combine(resolved, part);
                if (!File.Exists(next) && !Directory.Exists(next) && Directory.Exists(resolved))
                {
                    foreach (string entry in Directory.GetFileSystemEntries(resolved))
                    {
                        if (string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase))
                        {
                            next = entry;
                            break;
                        }
                    }
                }
                resolved = next;
            }
            return resolved;
        }
    }
}

namespace dradaria.agent.framework.Common
{
    /// <summary>
    /// The framework's common namespace; this module uses nothing from it.
    /// </summary>
    internal static class CommonNamespace
    {
    }
}
