/*
 * Collects the folders whose selection changed and counts how many went from selected or partial
 * to not selected, and how many went the other way. Items that are not dirty are ignored, so a
 * caller may pass every folder it visits.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Services.FilesSync;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    public class SelectiveSyncChanges
    {
        private readonly List<FolderTreeItem> _changedFolders;

        public SelectiveSyncChanges()
        {
            _changedFolders = new List<FolderTreeItem>();
        }

        public int SwitchedOffCount { get; private set; }
        public int SwitchedOnCount { get; private set; }
        public IEnumerable<FolderTreeItem> ChangedFolders => _changedFolders;

        public void AddChangedFolder(FolderTreeItem changedItem)
        {
            if (changedItem == null)
            {
                throw new ArgumentNullException(nameof(changedItem));
            }

            if (!changedItem.IsDirty)
            {
                return;
            }

            _changedFolders.Add(changedItem);

            // Folders that were originally selected or partial count as switched off when the
            // current state has the NotSelected flag; folders that were originally unselected
            // count as switched on when they are now selected or partial.
            if (changedItem.OriginalState.HasFlag(NodeSelectionState.Selected) ||
                changedItem.OriginalState.HasFlag(NodeSelectionState.ChildNotSelected))
            {
                if (changedItem.State.HasFlag(NodeSelectionState.NotSelected))
                {
                    SwitchedOffCount++;
                }
            }
            else
            {
                if (changedItem.OriginalState.HasFlag(NodeSelectionState.NotSelected))
                {
                    if (changedItem.State.HasFlag(NodeSelectionState.Selected) ||
                        changedItem.State.HasFlag(NodeSelectionState.ChildNotSelected))
                    {
                        SwitchedOnCount++;
                    }
                }
            }
        }
    }
}
