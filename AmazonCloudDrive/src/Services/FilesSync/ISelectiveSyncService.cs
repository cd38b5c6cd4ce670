/*
 * Contract that decides which local records and cloud nodes take part in sync, and changes that
 * selection for one node or many, with an optional exclusion reason.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface ISelectiveSyncService
    {
        /// <summary>
        /// Marked obsolete; IsRecordSelected, which works from a sync record rather than a bare
        /// path, is the preferred call.
        /// </summary>
        [Obsolete("Should use IsRecordSelected - only use if you are really sure")]
        bool IsLocalPathSelected(string path);

        bool IsRecordSelected(FilesSyncRecord record);

        Task<bool> IsNodeSelected(Node node);
        /// <summary>
        /// The result is a flags value, so a node can be selected while one of its children is not.
        /// </summary>
        Task<NodeSelectionState> GetNodeSelectionState(Node node);
        Task<bool> UpdateNode(Node node, bool selected, ExcludedFolderReason? reason = null);
        Task<bool> UpdateNodes(List<Node> nodes, bool selected, ExcludedFolderReason? reason = null);

        void ExcludeCloudFoldersInRoot();
        List<SelectiveSyncNode> GetNodeSelectionSettings();
    }
}
