namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Folder node for a ".photoslibrary" package root; it is built and filled like any other
    /// folder node.
    /// </summary>
    public class AutoSavePhotoLibraryNode : AutoSaveFolderNode
    {
        public AutoSavePhotoLibraryNode(string[] relativePathTokens, AutoSaveFolderNode parent)
            : base(relativePathTokens, parent)
        {
        }

        public AutoSavePhotoLibraryNode(AutoSaveItem item, AutoSaveFolderNode parent)
            : base(item, parent)
        {
        }
    }
}
