/*
 * Supplies the selective-sync outline view with its folder tree. The top level comes from the view
 * model's SyncFolders list, and each deeper level comes from the Children of the FolderTreeItem
 * passed in.
 */
using System;
using AppKit;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    internal class SelectiveSyncDataSource : NSOutlineViewDataSource
    {
        private SelectiveSyncWindowViewModel _viewModel;

        public SelectiveSyncDataSource(SelectiveSyncWindowViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// The cast assumes every non-null item came from this source and is a FolderTreeItem;
        /// GetChildrenCount and ItemExpandable make the same assumption.
        /// </summary>
        public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, [CanBeNull] NSObject item)
        {
            if (outlineView == null)
            {
                throw new ArgumentNullException(nameof(outlineView));
            }

            if (item == null)
            {
                return _viewModel.SyncFolders[(int)childIndex];
            }

            return ((FolderTreeItem)item).Children[(int)childIndex];
        }

        public override nint GetChildrenCount(NSOutlineView outlineView, [CanBeNull] NSObject item)
        {
            if (outlineView == null)
            {
                throw new ArgumentNullException(nameof(outlineView));
            }

            if (item == null)
            {
                return _viewModel.SyncFolders.Count;
            }

            return ((FolderTreeItem)item).Children.Count;
        }

        public override bool ItemExpandable(NSOutlineView outlineView, [CanBeNull] NSObject item)
        {
            if (outlineView == null)
            {
                throw new ArgumentNullException(nameof(outlineView));
            }

            if (item == null)
            {
                return false;
            }

            // A folder shows an expander only once it already holds children, so children that
            // arrive later need an outline reload before the folder becomes expandable.
            return ((FolderTreeItem)item).Children.Count > 0;
        }
    }
}
