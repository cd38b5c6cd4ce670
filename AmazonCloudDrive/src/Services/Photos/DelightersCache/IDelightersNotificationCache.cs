/*
 * Holds notifications of type T, which must be an INotification. Save takes one, TryGet yields a
 * single one, Purge runs asynchronously, and cached thumbnail paths can be listed.
 */
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Photos.DelightersCache
{
    public interface IDelightersNotificationCache<T> where T : INotification
    {
        void Save(T notification);
        Task Purge();
        bool TryGet(out T notification);
        IEnumerable<string> GetCachedThumbnailPaths();
    }
}
