/*
 * Disposable source of an observable collection of drop options.
 */
using System;
using System.Collections.ObjectModel;

namespace Amazon.CloudDrive.Services.DragDrop
{
    public interface IDragDropOptionProvider : IDisposable
    {
        ObservableCollection<IDragDropOption> Options { get; }
    }
}
