/*
 * Holds the available drag-and-drop options in one observable collection that starts empty and is
 * never replaced; Dispose does nothing.
 */
using System;
using System.Collections.ObjectModel;

namespace Amazon.CloudDrive.Services.DragDrop
{
    public class DragDropOptionProvider : IDragDropOptionProvider, IDisposable
    {
        public DragDropOptionProvider()
        {
            Options = new ObservableCollection<IDragDropOption>();
        }

        public void Dispose()
        {
        }

        public ObservableCollection<IDragDropOption> Options { get; }
    }
}
