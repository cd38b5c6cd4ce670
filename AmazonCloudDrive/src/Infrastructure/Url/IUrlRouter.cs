/*
 * Routes a URL string asynchronously; the returned Task carries no result.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Infrastructure.Url;

public interface IUrlRouter
{
    Task Route(string url);
}
