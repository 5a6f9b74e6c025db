namespace dradaria.agent.IntegratedBackupMaintenance
{
    /// <summary>
    /// A setting that may be on, off or not yet received from the server.
    /// </summary>
    public enum TriState
    {
        TrueState,
        FalseState,
        UnknownState
    }
}
