namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// A set of node fields sent as the body of a PATCH on the node.
    /// </summary>
    public interface INodeChange
    {
    }
}
