using System;
using Amazon.CloudDrive.Services.DragDrop;

namespace Amazon.CloudDrive.UI.DragDrop
{
    /// <summary>
    /// A fixed drop target of the drive window: the option that handles the dropped paths, and
    /// whether a drag is over it now.
    /// </summary>
    public class StaticDragDropOptionViewModel : ReactiveLiteObject
    {
        private bool _active;

        public StaticDragDropOptionViewModel(IDragDropOption dragDropOption)
        {
            DragDropOption = dragDropOption ?? throw new ArgumentNullException(nameof(dragDropOption));
        }

        public IDragDropOption DragDropOption { get; }

        public bool Active
        {
            get => _active;
            set => RaiseAndSetIfChanged(ref _active, value);
        }
    }
}
