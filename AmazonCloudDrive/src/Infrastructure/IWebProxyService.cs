/*
 * Configures a caller's HttpClientHandler proxy and exposes Changed, an observable yielding the
 * service itself.
 */
using System;
using System.Net.Http;

namespace Amazon.CloudDrive.Infrastructure
{
    public interface IWebProxyService
    {
        IObservable<IWebProxyService> Changed { get; }

        void ConfigureProxy(HttpClientHandler handler);
    }
}
