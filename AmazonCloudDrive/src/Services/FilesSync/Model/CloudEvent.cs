/*
 * Pairs a changed cloud node with the source that reported it; the constructor rejects a null
 * node, so ToString can read NodeId directly.
 */
using System;

using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.FilesSync.Model;

public class CloudEvent
{
    public CloudEvent(Node node, EventSource eventSource)
    {
        if (node is null) throw new ArgumentNullException(nameof(node));
        Node = node;
        EventSource = eventSource;
    }

    public Node Node { get; }

    public EventSource EventSource { get; }

    public override string ToString() => $"node was changed \"{Node.NodeId}\" (received from {EventSource})";
}
