namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// The sync identity kept with a local file or folder (see <see cref="IFilesSyncMetadata"/>):
    /// the cloud node and record uuid it belongs to, and the id of the file it was stored on, so a
    /// copy of the file elsewhere can be told from the file itself.
    /// </summary>
    public class FilesSyncRecordMetadata
    {
        public string NodeId { get; set; }

        public string Uuid { get; set; }

        public TargetType TargetType { get; set; }

        public string FileId { get; set; }
    }
}
