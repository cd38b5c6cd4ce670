/*
 * Named handler that executes a PhotosRequest asynchronously and reports a bool outcome.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Infrastructure.Url.Handlers;

public interface IUrlHandler
{
    string Name { get; }

    Task<bool> Execute(PhotosRequest request);
}
