namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Base of the database interfaces built on the shared SQLite database base class; callers use
    /// the members of the derived interfaces only.
    /// </summary>
    public interface IBaseDatabase
    {
    }
}
