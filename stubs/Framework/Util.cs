// Stand-in for the device agent framework's utilities: registry, disk, Base64, system start time and
// WMI queries, over the .NET and Mono APIs.
namespace dradaria.agent.framework.util
{
    using System;
    using System.IO;
    using System.Text;
    using Microsoft.Win32;

    public enum MaintenanceDataType
    {
        RebootActivity
    }

    /// <summary>
    /// A named component status tree.
    /// </summary>
    public class OneDeepComplexTConfig
    {
        public OneDeepComplexTConfig(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class RegistryUtil
    {
        public enum Hive
        {
            HKEY_LOCAL_MACHINE = unchecked((int)RegistryHive.LocalMachine)
        }

        public static string ReadRegKey64(Hive hive, string key, string valueName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey((RegistryHive)hive, RegistryView.Registry64))
            using (RegistryKey subKey = baseKey.OpenSubKey(key))
            {
                return subKey?.GetValue(valueName)?.ToString();
            }
        }

        /// <summary>
        /// The readName value of the first subkey of key whose matchName value equals matchData.
        /// </summary>
        public static string GetDataBy_KeyValueNameAndValueData64(Hive hive, string key, string matchName, string matchData, string readName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey((RegistryHive)hive, RegistryView.Registry64))
            using (RegistryKey parent = baseKey.OpenSubKey(key))
            {
                foreach (string name in parent?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey subKey = parent.OpenSubKey(name))
                    {
                        if (string.Equals(subKey?.GetValue(matchName)?.ToString(), matchData, StringComparison.OrdinalIgnoreCase))
                        {
                            return subKey.GetValue(readName)?.ToString();
                        }
                    }
                }
            }
            return null;
        }

        public static bool Is64BitWindows()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }

    public static class Utility
    {
        public static long GetSystemDriveAvailableDiskSpace_Bytes()
        {
            return new DriveInfo(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory)).AvailableFreeSpace;
        }

        public static string Base64DecodeUTF8(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
    }

    /// <summary>
    /// When the machine last started: the later of its real start, from the uptime, and the moment
    /// the reboot stand-in last restarted it, kept in the registry so that it lasts across runs.
    /// </summary>
    public static class SystemTicks
    {
        private const string RestartKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\dradaria\agent\Reboot";
        private const string RestartValue = "StandInRestartTime";

        public static DateTime GetSystemStartupTime()
        {
            DateTime started = DateTime.Now.AddMilliseconds(-(Environment.TickCount & int.MaxValue));
            object restartedAt = Registry.GetValue(RestartKey, RestartValue, null);
            if (restartedAt != null)
            {
                DateTime restarted = DateTime.FromBinary(Convert.ToInt64(restartedAt));
                if (restarted > started)
                {
                    return restarted;
                }
            }
            return started;
        }

        internal static void Restarted()
        {
            Registry.SetValue(RestartKey, RestartValue, DateTime.Now.ToBinary(), RegistryValueKind.QWord);
        }
    }
}

namespace dradaria.agent.framework.wmi.common
{
    using System;

    public static class WMIHelper
    {
        public enum OSArchitecture
        {
            _64Bit,
            _32Bit
        }

        public static OSArchitecture GetOSArchitecture()
        {
            return Environment.Is64BitOperatingSystem ? OSArchitecture._64Bit : OSArchitecture._32Bit;
        }
    }
}

namespace dradaria.agent.Reboot
{
    using dradaria.agent.framework;
    using dradaria.agent.framework.util;

    /// <summary>
    /// Stand-in for the agent's maintenance schedule: whether a reboot window is configured.
    /// </summary>
    public class MaintenanceScheduleUtil
    {
        public static MaintenanceScheduleUtil Instance { get; } = new MaintenanceScheduleUtil();

        public bool IsRebootScheduleConfigured(MaintenanceDataType type, AgentLog logger)
        {
            return ApplianceConfig.Instance.RebootScheduleConfigured;
        }
    }

    /// <summary>
    /// Stand-in for the agent's reboot service. Rebooting is the device's: SetReboot restarts the
    /// stand-in machine, so SystemTicks reports that moment as its start.
    /// </summary>
    public class RebootManager
    {
        private static readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(RebootManager)));

        public static RebootManager Instance { get; } = new RebootManager();

        public MaintenanceDataType? PendingReboot { get; private set; }

        public void SetReboot(MaintenanceDataType type)
        {
            if (Logger.IsWarnEnabled) Logger.WarnFormat("RebootManager: rebooting the machine for {0}.", type);
            PendingReboot = null;
            SystemTicks.Restarted();
        }

        public void SetPendingReboot(MaintenanceDataType type)
        {
            PendingReboot = type;
            if (Logger.IsWarnEnabled) Logger.WarnFormat("RebootManager: reboot pending for {0}, waiting for a manual reboot.", type);
        }
    }
}
