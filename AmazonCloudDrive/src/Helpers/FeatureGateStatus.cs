namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Members are ordered from least to most enabled.
    /// </summary>
    public enum FeatureGateStatus
    {
        Disabled,
        Enabled,
        FullDialUp,
        /// <summary>
        /// Derived from analytics rather than from the gate itself, so it can differ from the gated
        /// state.
        /// </summary>
        Active // Fallback to analytics. May cause false positives in future, if classifier changes.
    }
}
