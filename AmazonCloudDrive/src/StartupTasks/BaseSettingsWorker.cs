/*
 * A base for workers that build versioned request URLs and fetch them through a shared HttpClient.
 * The Get* helpers fill placeholder {0} of a caller-given format with the app version, device
 * serial id, OS model and a two-part OS version, in various combinations joined by hyphens. The
 * MakeHttpRequest overloads send a GET built by BaseService.CreateRequest and hand the response to
 * a caller callback. Network and other exceptions are logged rather than thrown, and the generic
 * overload then returns a default value.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.StartupTasks
{
    public abstract class BaseSettingsWorker
    {
        /// <summary>
        /// Supplied by the subclass and used for every request. It is not disposed here.
        /// </summary>
        private readonly HttpClient _client;

        protected BaseSettingsWorker(HttpClient client, [NotNull] IAppInfo appInfo,
                                     [NotNull] IEnvironment environment, [NotNull] ILogger logger)
        {
            _client = client;

            AppInfo = appInfo;
            Environment = environment;
            Logger = logger;
        }

        protected IAppInfo AppInfo { get; private set; }

        protected IEnvironment Environment { get; private set; }

        protected ILogger Logger { get; private set; }

        [NotNull]
        public string GetAppVersionUrl([NotNull] string format)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            // Only {0} is filled. For example, "cfg-{0}.json" with a version that renders as 1.2
            // gives "cfg-1.2.json".
            return string.Format(format, AppInfo.Version);
        }

        [NotNull]
        public string GetAppVersionAndDeviceSerialNumber([NotNull] string format)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            // Version and serial are joined with a hyphen into one value, e.g. "1.2-ABC123" for
            // {0}.
            return string.Format(format, AppInfo.Version + "-" + AppInfo.DeviceSerialId);
        }

        [NotNull]
        public string GetAppVersionAndOSModelUrl([NotNull] string format)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            return string.Format(format, AppInfo.Version + "-" + Environment.OSModel);
        }

        [NotNull]
        public string GetAppVersionAndOSModelAndOSVersionUrl([NotNull] string format)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            // Version.ToString(2) keeps major and minor only. For example, OS 10.0.19041 with
            // model "M" and app 1.2 gives "1.2-M-10.0".
            return string.Format(format, $"{AppInfo.Version}-{Environment.OSModel}-{Environment.OSVersion.ToString(2)}");
        }

        [NotNull]
        public string GetOSModelUrl([NotNull] string format)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            return string.Format(format, Environment.OSModel);
        }

        [NotNull]
        public string GetOSModelAndOSVersionUrl([NotNull] string format)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            // Same two-part OS version as above, but without the app version, e.g. "M-10.0".
            return string.Format(format, Environment.OSModel + "-" + Environment.OSVersion.ToString(2));
        }

        [CanBeNull]
        public async Task<T> MakeHttpRequest<T>([NotNull] string url, [NotNull] Func<HttpResponseMessage, Task<T>> doThis, T defaultValue = default(T))
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            if (doThis == null)
            {
                throw new ArgumentNullException("doThis");
            }

            try
            {
                var request = BaseService.CreateRequest(HttpMethod.Get, url);
                var response = await _client.SendAsync(request).ConfigureAwait(false);

                return await doThis(response).ConfigureAwait(false);
            }
            catch (System.Net.WebException)
            {
                // WebException is logged as a warning without the exception object. Any other
                // exception, including one thrown by doThis, goes to the Error branch below.
                Logger.Warning("There was a problem with {0}.", url);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "There was a problem with {0}.", url);
            }

            // Reached only after a caught exception, so callers cannot tell a failure from a
            // callback that returned defaultValue.
            return defaultValue;
        }

        /// <summary>
        /// Here doThis reports success as a bool. A false return is logged with the same warning as
        /// a WebException, and nothing is returned to the caller.
        /// </summary>
        public async Task MakeHttpRequest([NotNull] string url, [NotNull] Func<HttpResponseMessage, Task<bool>> doThis)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            if (doThis == null)
            {
                throw new ArgumentNullException("doThis");
            }

            try
            {
                var request = BaseService.CreateRequest(HttpMethod.Get, url);
                var response = await _client.SendAsync(request).ConfigureAwait(false);

                if(await doThis(response).ConfigureAwait(false) == false)
                {
                    Logger.Warning("There was a problem with {0}.", url);
                }
            }
            catch (System.Net.WebException)
            {
                Logger.Warning("There was a problem with {0}.", url);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "There was a problem with {0}.", url);
            }
        }

        public Version OSVersion
        {
            get { return Environment.OSVersion; }
        }
    }
}
