/*
 * Contract for a cloud node scanner that publishes changed nodes in batches as lists, accepts scan
 * requests for one node id or in general, and can publish a node's immediate children.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface ICloudDriveScannerService
    {
        IObservable<List<Node>> NodesChanged { get; }

        void ScanNode(string nodeId);
        /// <summary>
        /// Both flags are optional: when omitted, changes are not fetched first and new folders are
        /// checked.
        /// </summary>
        void RequestScan(bool getChangesFirst = false, bool checkForNewFolders = true);
        void PublishImmediateChildren(string nodeId);
    }
}
