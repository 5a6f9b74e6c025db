namespace AgentHost
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using dradaria.agent.framework;
    using dradaria.agent.framework.rpc;
    using dradaria.agent.framework.serverproxy;
    using dradaria.agent.IntegratedBackupMaintenance;
    using log4net;
    using log4net.Core;
    using log4net.Repository.Hierarchy;

    /// <summary>
    /// Does the device agent's part: starts the module, pushes a profile, hands on the server's
    /// config values and runs maintenance cycles, printing the installation status after each.
    /// Usage: AgentHost.exe [--cycles N] [--profile FILE] [key=value ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure();
            ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Info;

            int cycles = 1;
            string profileFile = Path.Combine(ServerProxy.Instance.ServerFolder, "SampleProfile.xml");
            int i = 0;
            for (; i < args.Length && args[i].StartsWith("--"); i += 2)
            {
                if (args[i] == "--cycles")
                {
                    cycles = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--profile")
                {
                    profileFile = args[i + 1];
                }
            }

            IntegratedBackupMaint.Instance.Start();

            // The profile goes first: its push enables the module, and the values given after it
            // (such as BackupManager=false) have the last word.
            using (FileStream stream = File.OpenRead(profileFile))
            {
                IntegratedBackupConfigReader.Instance.create((T_Config[])new XmlSerializer(typeof(T_Config[])).Deserialize(stream));
            }
            for (; i < args.Length; i++)
            {
                string[] pair = args[i].Split(new[] { '=' }, 2);
                AgentConfigManager.NotifyConfigValue(pair[0], pair.Length > 1 ? pair[1] : string.Empty, null);
            }

            for (int cycle = 1; cycle <= cycles; cycle++)
            {
                IntegratedBackupClient.Instance.ExecuteD2DRoutine();
                Console.WriteLine("Cycle {0}: {1}", cycle, IntegratedBackupConfig.Instance.InstallationStatus);
            }
            return 0;
        }
    }
}
