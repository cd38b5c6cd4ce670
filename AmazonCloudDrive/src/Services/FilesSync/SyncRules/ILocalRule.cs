namespace Amazon.CloudDrive.Services.FilesSync.SyncRules
{
    /// <summary>
    /// A sync rule of the local side: the resolver asks each in turn whether it matches the record,
    /// the nodes and the event, and takes the operation of the one that does.
    /// </summary>
    public interface ILocalRule : IOperationRule
    {
    }
}
