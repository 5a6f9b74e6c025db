namespace dradaria.agent.IntegratedBackupD2D17Client
{
    using D2DEngine;
    using dradaria.agent.framework;
    using dradaria.agent.IntegratedBackupD2DClient;
    using D2DClient = dradaria.agent.IntegratedBackupMaintenance.IntegratedBackupD2DClient;

    /// <summary>
    /// An engine profile of the 17 family.
    /// </summary>
    public interface I_IntegratedBackupD2D17Config : I_IntegratedBackupD2DConfig
    {
    }

    /// <summary>
    /// The 17 family's configuration has the 16 family's shape.
    /// </summary>
    public class IntegratedBackupD2D17Config : D2DClient.IntegratedBackupD2DConfig, I_IntegratedBackupD2D17Config
    {
    }

    public class IntegratedBackupD2D17CloudConfig
    {
        public CloudDestination ArchiveCloudDest = new CloudDestination();
    }

    /// <summary>
    /// The 17 family's engine client; the engine's service is the same.
    /// </summary>
    public class IntegratedBackupD2D17Manager : D2DClient.IntegratedBackupD2DManager
    {
        public IntegratedBackupD2D17Manager(AgentLog logger) : base(logger)
        {
        }
    }
}
