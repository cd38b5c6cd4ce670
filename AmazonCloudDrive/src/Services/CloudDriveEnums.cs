namespace Amazon.CloudDrive.Services
{
    // NOTE: if a constant's value is changed, then exisiting registry records could be affected when this enum is serialized into the database
    public enum CloudDriveConflictResolution
    {
        /// <summary>
        /// Values are persisted, so they must not be renumbered.
        /// </summary>
        None = 0,
        Rename = 1,
        RenameExisting = 2
    }

    public enum CloudDriveIdType
    {
        NodeId = 0,
        LocalId = 1
    }

    /// <summary>
    /// Unknown is zero, so a default value means no hash type.
    /// </summary>
    public enum FileHashType
    {
        Unknown = 0,
        MD5 = 1,
        CRC32 = 2
    }
}
