/*
 * Contract that dispatches dropped paths asynchronously; destinationNodeId is optional and may be
 * null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.DragDrop;

public interface IDragDropHandler
{
    Task Dispatch(IEnumerable<string> paths, [CanBeNull] string destinationNodeId = null);
}
