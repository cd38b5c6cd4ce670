/*
 * Maps cloud nodes to local and cloud paths under a base path, with overloads that take a known
 * parent list and async overloads that take only the node.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface ISyncPathMapper
    {
        string BasePath { get; }

        /// <summary>
        /// The task may yield null.
        /// </summary>
        [ItemCanBeNull]
        Task<Node> GetParentNode(string path);

        string GetLocalPath(Node node, PathNodeList parents);
        Task<string> GetLocalPath(Node node);

        /// <summary>
        /// The separator defaults to a forward slash.
        /// </summary>
        string GetCloudPath(Node node, PathNodeList parents, string separator = "/");
        Task<string> GetCloudPath(Node node, string separator = "/");
    }
}
