/*
 * Flags for a node's selection; no member is zero, and Selected together with ChildNotSelected
 * makes 0x06.
 */
using System;

namespace Amazon.CloudDrive.Services.FilesSync
{
    [Flags]
    public enum NodeSelectionState
    {
        NotSelected = 0x01,
        Selected = 0x02,
        ChildNotSelected = 0x04
    }
}
