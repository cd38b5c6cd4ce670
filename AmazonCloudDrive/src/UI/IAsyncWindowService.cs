/*
 * TParam is contravariant; Show returns void, while ShowDialog returns a Task.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI
{
    public interface IAsyncWindowService<in TParam> : IWindowServiceBase
    {
        void Show(TParam param);
        Task ShowDialog(TParam param);
    }
}
