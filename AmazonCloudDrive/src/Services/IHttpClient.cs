/*
 * Sends HTTP requests asynchronously, with an overload taking an IHttpConfig whose Timeout can be
 * set; Dispose is declared directly, not through IDisposable.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services;

public interface IHttpClient
{
    Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, CancellationToken cancellationToken);
    Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, CancellationToken cancellationToken, IHttpConfig config);
    void Dispose();
}

public interface IHttpConfig
{
    System.TimeSpan Timeout { get; set; }
}
