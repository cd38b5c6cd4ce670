namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// The service's spelling of a conflict resolution; None sends nothing, so the service's own
    /// rule applies.
    /// </summary>
    public static class CloudDriveConflictResolutionExtensions
    {
        public static string GetServiceValue(this CloudDriveConflictResolution conflictResolution)
        {
            switch (conflictResolution)
            {
                case CloudDriveConflictResolution.Rename:
                    return "RENAME";
                case CloudDriveConflictResolution.RenameExisting:
                    return "RENAME_EXISTING";
                default:
                    return null;
            }
        }
    }
}
