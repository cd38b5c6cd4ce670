using System;
using Amazon.CloudDrive.Services.DragDrop;

namespace Amazon.CloudDrive.UI.DragDrop
{
    /// <summary>
    /// The drive window's drop overlay: files dropped on it go to a cloud folder the user
    /// chooses.
    /// </summary>
    public class DragDropViewModel : ReactiveLiteObject
    {
        public DragDropViewModel(ChooseDestinationOption chooseDestinationOption)
        {
            if (chooseDestinationOption == null) throw new ArgumentNullException(nameof(chooseDestinationOption));
            ChooseFolderOption = new StaticDragDropOptionViewModel(chooseDestinationOption);
        }

        public StaticDragDropOptionViewModel ChooseFolderOption { get; }

        protected override void Dispose(bool disposing)
        {
            ChooseFolderOption.Dispose();
            base.Dispose(disposing);
        }
    }
}
