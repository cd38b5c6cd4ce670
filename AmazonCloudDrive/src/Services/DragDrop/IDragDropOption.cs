/*
 * One drop action that receives the dropped paths asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.DragDrop;

public interface IDragDropOption 
{
    Task OnDrop(IEnumerable<string> paths);
}
