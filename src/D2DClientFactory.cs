/*
 * Reports the managed engine family as an enum. It asks the client on every call whether the 17
 * version is in use, and the singleton holds no state of its own.
 */
namespace dradaria.agent.IntegratedBackupMaintenance
{
    /// <summary>
    /// Tells which engine family (16 or 17) is managed.
    /// </summary>
    public class D2DClientFactory
    {
        public enum SupportedVersion
        {
            Sixteen,
            Seventeen
        }

        private static readonly D2DClientFactory instance = new D2DClientFactory();

        private D2DClientFactory()
        {
        }

        public static D2DClientFactory Instance => instance;

        public SupportedVersion GetSupportedVersion()
        {
            // Any answer other than 17 counts as Sixteen.
            return IntegratedBackupClient.Instance.IsD2D17Version() ? SupportedVersion.Seventeen : SupportedVersion.Sixteen;
        }
    }
}
