/*
 * Exposes the Current parameter, removes the first item matching a predicate, and shows the next
 * one asynchronously.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI
{
    public interface IWindowQueue<TParam>
    {
        TParam Current { get; }
        void RemoveFirst(System.Func<TParam, bool> predicate); 
        Task ShowNext(TParam param);
    }
}
