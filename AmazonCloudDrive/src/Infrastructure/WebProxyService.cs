using System;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Applies the customer's proxy preference (none, the system's, or a manual server and port)
    /// to the HTTP handlers, and tells when that preference changes. --use-charles-config sends
    /// the requests through a Charles proxy on this machine instead.
    /// </summary>
    public class WebProxyService : IWebProxyService, IDisposable
    {
        public const string CharlesProxyAddress = "http://localhost:8888";

        private readonly Mutable<ICustomerSettings> _customerSettings;
        private readonly Subject<IWebProxyService> _changed = new Subject<IWebProxyService>();
        private ICustomerSettings _watchedSettings;
        private IDisposable _subscription;

        public WebProxyService(Mutable<ICustomerSettings> customerSettings)
        {
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
        }

        public IObservable<IWebProxyService> Changed => _changed;

        public void ConfigureProxy(HttpClientHandler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            if (App.UseCharlesProxyConfig)
            {
                handler.UseProxy = true;
                handler.Proxy = new WebProxy(CharlesProxyAddress);
                return;
            }

            // Before sign-in there are no customer settings: the system's proxy is used.
            var settings = _customerSettings();
            Watch(settings);
            switch (settings?.ProxySettingsType ?? ProxySettingsType.AutoDetect)
            {
                case ProxySettingsType.NoProxy:
                    handler.UseProxy = false;
                    handler.Proxy = null;
                    break;
                case ProxySettingsType.Manual when !string.IsNullOrWhiteSpace(settings?.ProxyServer):
                    handler.UseProxy = true;
                    handler.Proxy = settings.ProxyPort.HasValue
                        ? new WebProxy(settings.ProxyServer, settings.ProxyPort.Value)
                        : new WebProxy(settings.ProxyServer);
                    break;
                default:
                    handler.UseProxy = true;
                    handler.Proxy = null;
                    break;
            }
        }

        public void Dispose()
        {
            _subscription?.Dispose();
            _changed.Dispose();
        }

        /// <summary>
        /// Follows the settings in use, and tells when one of the three proxy values changes.
        /// </summary>
        private void Watch(ICustomerSettings settings)
        {
            if (settings == null || ReferenceEquals(settings, _watchedSettings)) return;

            _watchedSettings = settings;
            _subscription?.Dispose();
            _subscription = settings.Changed
                .Select(s => (s.ProxySettingsType, s.ProxyServer, s.ProxyPort))
                .StartWith((settings.ProxySettingsType, settings.ProxyServer, settings.ProxyPort))
                .DistinctUntilChanged()
                .Skip(1)
                .Subscribe(_ => _changed.OnNext(this));
        }
    }
}
