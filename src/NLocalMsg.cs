namespace dradaria.agent.IntegratedBackupMaintenance
{
    using System.Resources;

    /// <summary>
    /// The module's user-facing messages, from the NLocalMsg resource file.
    /// </summary>
    public static class NLocalMsg
    {
        private static readonly ResourceManager m_resources = new ResourceManager(typeof(NLocalMsg).FullName, typeof(NLocalMsg).Assembly);

        public static string Get_Exception_String(string key)
        {
            return m_resources.GetString(key);
        }
    }
}
