using System.IO;
using System.Threading;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Builder for creating and configuring Weblab native clients with a fluent interface.
    /// </summary>
    public sealed class WeblabClientBuilder
    {
        // Default values for configuration parameters
        private const string OperatingSystemWindows = "Windows";
        /// <summary>
        /// The macOS name is only applied when the host reports the OSX platform; Linux and other
        /// hosts get no default and fail in ApplyDefaults.
        /// </summary>
        private const string OperatingSystemMacOS = "macOS";
        private const string OperatingSystemLinux = "Linux";
        private const string DefaultWorkingDirectoryName = "WeblabNativeClient";

        // AppVersion validation pattern: digits and dots only.
        private const string AppVersionValidationPattern = @"^[\d.]+$";

        /// <summary>
        /// Warn is the native log threshold used unless WithLogLevel is called; it filters native
        /// messages whether or not a log handler is attached.
        /// </summary>
        private AmazonWeblabLogLevel _logLevel = AmazonWeblabLogLevel.Warn;
        /// <summary>
        /// Twenty seconds by default; WithTimeout rejects zero or negative spans, so a builder
        /// cannot wait forever.
        /// </summary>
        private TimeSpan _initializationTimeout = TimeSpan.FromSeconds(20);
        private AmazonWeblabDomain? _domain;
        private string? _appId;
        private string? _appVersion;
        private string? _operatingSystem;
        private string? _operatingSystemVersion;
        private string? _workingDirectory;
        private EventHandler<WeblabLogEventArgs>? _logHandler;
        private EventHandler<WeblabMetricEventArgs>? _metricHandler;
        private HttpClient? _httpClient;

        /// <summary>
        /// Sets the Weblab domain (Prod, Pilot, or Test).
        /// </summary>
        /// <param name="domain">The domain to connect to</param>
        /// <returns>The builder instance for method chaining</returns>
        public WeblabClientBuilder WithDomain(AmazonWeblabDomain domain)
        {
            // Domain has no default, so ValidateConfiguration rejects a build where this was never
            // called.
            _domain = domain;
            return this;
        }

        /// <summary>
        /// Sets the application ID.
        /// </summary>
        /// <param name="appId">The application identifier</param>
        /// <returns>The builder instance for method chaining</returns>
        /// <exception cref="ArgumentException">Thrown when appId is null or whitespace</exception>
        public WeblabClientBuilder WithAppId(string appId)
        {
            if (string.IsNullOrWhiteSpace(appId))
            {
                throw new ArgumentException("App ID cannot be null or whitespace.", nameof(appId));
            }
            _appId = appId;
            return this;
        }

        /// <summary>
        /// Sets the application version.
        /// </summary>
        /// <param name="appVersion">The application version</param>
        /// <returns>The builder instance for method chaining</returns>
        /// <exception cref="ArgumentException">Thrown when appVersion is null, whitespace, or contains invalid characters</exception>
        public WeblabClientBuilder WithAppVersion(string appVersion)
        {
            if (string.IsNullOrWhiteSpace(appVersion))
            {
                throw new ArgumentException("App version cannot be null or whitespace.", nameof(appVersion));
            }
            // Whitespace is rejected before this check, so an empty string never reaches the
            // pattern. The pattern allows digits and dots in any order, so "1.2.3" passes, and so
            // do "..." and "1..2", while "1.2-beta" fails.
            if (!Regex.IsMatch(appVersion, AppVersionValidationPattern))
            {
                throw new ArgumentException($"App version '{appVersion}' contains invalid characters. Only numbers and dots are allowed (e.g., '1.2.3').", nameof(appVersion));
            }
            _appVersion = appVersion;
            return this;
        }

        /// <summary>
        /// Sets the operating system.
        /// </summary>
        /// <param name="operatingSystem">The operating system name</param>
        /// <returns>The builder instance for method chaining</returns>
        /// <exception cref="ArgumentException">Thrown when operatingSystem is null or whitespace</exception>
        public WeblabClientBuilder WithOperatingSystem(string operatingSystem)
        {
            if (string.IsNullOrWhiteSpace(operatingSystem))
            {
                throw new ArgumentException("Operating system cannot be null or whitespace.", nameof(operatingSystem));
            }
            _operatingSystem = operatingSystem;
            return this;
        }

        /// <summary>
        /// Sets the operating system version.
        /// </summary>
        /// <param name="operatingSystemVersion">The operating system version</param>
        /// <returns>The builder instance for method chaining</returns>
        /// <exception cref="ArgumentException">Thrown when operatingSystemVersion is null or whitespace</exception>
        public WeblabClientBuilder WithOperatingSystemVersion(string operatingSystemVersion)
        {
            if (string.IsNullOrWhiteSpace(operatingSystemVersion))
            {
                throw new ArgumentException("Operating system version cannot be null or whitespace.", nameof(operatingSystemVersion));
            }
            _operatingSystemVersion = operatingSystemVersion;
            return this;
        }

        /// <summary>
        /// Sets the working directory for storing allocation files.
        /// </summary>
        /// <param name="workingDirectory">The directory path where allocation files will be stored</param>
        /// <returns>The builder instance for method chaining</returns>
        /// <exception cref="ArgumentException">Thrown when workingDirectory is null or whitespace</exception>
        public WeblabClientBuilder WithWorkingDirectory(string workingDirectory)
        {
            if (string.IsNullOrWhiteSpace(workingDirectory))
            {
                throw new ArgumentException("Working directory cannot be null or whitespace.", nameof(workingDirectory));
            }

            _workingDirectory = workingDirectory;
            return this;
        }

        /// <summary>
        /// Sets the native client library log level.
        /// </summary>
        /// <param name="logLevel">The minimum log level for the native client log messages that will be captured.  This is independent of setting a WithLogHandler.</param>
        /// <returns>The builder instance for method chaining</returns>
        public WeblabClientBuilder WithLogLevel(AmazonWeblabLogLevel logLevel)
        {
            _logLevel = logLevel;
            return this;
        }

        /// <summary>
        /// Sets a custom C# logger handler.
        /// </summary>
        /// <param name="handler">The event handler to receive log messages</param>
        /// <returns>The builder instance for method chaining</returns>
        /// <exception cref="ArgumentNullException">Thrown when handler is null</exception>
        public WeblabClientBuilder WithLogHandler(EventHandler<WeblabLogEventArgs> handler)
        {
            _logHandler = handler ?? throw new ArgumentNullException(nameof(handler));
            return this;
        }

        /// <summary>
        /// Sets a custom metrics handler.
        /// </summary>
        /// <param name="handler">The event handler to receive metrics</param>
        /// <returns>The builder instance for method chaining</returns>
        /// <exception cref="ArgumentNullException">Thrown when handler is null</exception>
        public WeblabClientBuilder WithMetricHandler(EventHandler<WeblabMetricEventArgs> handler)
        {
            _metricHandler = handler ?? throw new ArgumentNullException(nameof(handler));
            return this;
        }

        /// <summary>
        /// Sets a custom HTTP client for downloading allocation files.
        /// </summary>
        /// <param name="httpClient">The HTTP client to use for downloads</param>
        /// <returns>The builder instance for method chaining</returns>
        /// <exception cref="ArgumentNullException">Thrown when httpClient is null</exception>
        public WeblabClientBuilder WithCustomHttpClient(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            return this;
        }

        /// <summary>
        /// Sets the maximum time to wait for client initialization.
        /// </summary>
        /// <param name="timeout">The maximum time to wait for initialization</param>
        /// <returns>The builder instance for method chaining</returns>
        /// <exception cref="ArgumentException">Thrown when timeout is not positive</exception>
        public WeblabClientBuilder WithTimeout(TimeSpan timeout)
        {
            if (timeout <= TimeSpan.Zero)
            {
                throw new ArgumentException("Timeout must be positive.", nameof(timeout));
            }
            _initializationTimeout = timeout;
            return this;
        }

        /// <summary>
        /// Creates a new client builder instance.
        /// </summary>
        /// <returns>A new builder instance</returns>
        public static WeblabClientBuilder Create()
        {
            return new WeblabClientBuilder();
        }

        /// <summary>
        /// Applies default values for optional configuration parameters that have not been explicitly set.
        /// </summary>
        private void ApplyDefaults()
        {
            // Apply operating system defaults if not set
            if (string.IsNullOrWhiteSpace(_operatingSystem) || string.IsNullOrWhiteSpace(_operatingSystemVersion))
            {
                // Each field is defaulted separately through ??=, so a caller may set only the OS
                // name and still get the host version filled in. The exception below is thrown
                // even when only one of the two fields is missing.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    _operatingSystem ??= OperatingSystemWindows;
                    // Environment.OSVersion.Version.ToString() yields a dotted form such as
                    // "10.0.19045.0".
                    _operatingSystemVersion ??= Environment.OSVersion.Version.ToString();
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    _operatingSystem ??= OperatingSystemMacOS;
                    _operatingSystemVersion ??= Environment.OSVersion.Version.ToString();
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    _operatingSystem ??= OperatingSystemLinux;
                    _operatingSystemVersion ??= Environment.OSVersion.Version.ToString();
                }
                else
                {
                    // This throws only when an OS field is unset on a non-Windows, non-macOS, non-Linux host;
                    // setting both explicitly lets the build go ahead on any platform.
                    throw new PlatformNotSupportedException();
                }
            }

            // Apply working directory default if not set
            if (string.IsNullOrWhiteSpace(_workingDirectory))
            {
                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // On Windows this usually resolves to something like
                // C:\Users\name\AppData\Local\WeblabNativeClient.
                _workingDirectory = Path.Combine(appDataPath, DefaultWorkingDirectoryName);
            }
        }

        /// <summary>
        /// Builds and initializes the Weblab native client asynchronously.
        /// </summary>
        /// <returns>A task that completes when the client is initialized and ready, or faults with an exception if initialization fails or times out</returns>
        /// <exception cref="WeblabConfigurationException">Thrown when required configuration is missing or invalid</exception>
        /// <exception cref="TimeoutException">Thrown when initialization times out</exception>
        /// <exception cref="PlatformNotSupportedException">Thrown when running on unsupported platforms</exception>
        public async Task<IWeblabNativeClient> BuildAsync()
        {
            // Apply defaults for optional parameters
            ApplyDefaults();

            // Validate required configuration
            ValidateConfiguration();

            // Create default configuration
            var configuration = new WeblabClientConfiguration
            {
                Domain = _domain!.Value,
                AppId = _appId!,
                AppVersion = _appVersion!,
                OperatingSystem = _operatingSystem!,
                OperatingSystemVersion = _operatingSystemVersion!,
                WorkingDirectory = _workingDirectory!,
                LogLevel = _logLevel
            };

            // Create the WeblabNativeClient instance
            var nativeClient = new WeblabNativeClient(configuration);

            // Wire up event handlers if provided
            if (_logHandler != null)
            {
                // Handlers are attached before Initialize so that log and metric callbacks raised
                // during startup are not lost.
                nativeClient.LogReceived += _logHandler;
            }
            if (_metricHandler != null)
            {
                nativeClient.MetricReceived += _metricHandler;
            }

            // Create a TaskCompletionSource to wait for initialization
            var initializationTcs = new TaskCompletionSource<bool>();

            // Wire up initialization events
            nativeClient.ClientInitialized += (_, _) =>
            {
                // TrySetResult is used so that a second ClientInitialized event does nothing
                // instead of throwing.
                initializationTcs.TrySetResult(true);
            };

            // Setup network handling with optional custom HttpClient
            nativeClient.SetupInternalNetworkHandling(_httpClient);

            // Initialize the client
            nativeClient.Initialize();

            // Wait for initialization with timeout
            using var timeoutCts = new CancellationTokenSource(_initializationTimeout);
            // The timeout clock starts only after Initialize returns, so any time spent inside
            // Initialize itself is not counted.
            try
            {
                // WaitAsync stops only the wait; the native startup is not cancelled by the token,
                // which is why the client is disposed on timeout.
                await initializationTcs.Task.WaitAsync(timeoutCts.Token);
            }
            catch (OperationCanceledException ex) when (timeoutCts.Token.IsCancellationRequested)
            {
                // Clean up the client if initialization timed out
                nativeClient.Dispose();
                // Disposing before throwing means the caller never receives a half-started client.
                // The seconds are formatted with F0, so 1.5 s shows as "2".
                throw new TimeoutException($"Weblab client initialization timed out after {_initializationTimeout.TotalSeconds:F0} seconds. This usually indicates that the allocation file download timed-out, or it's validation failed.", ex);
            }

            // Reached only after ClientInitialized has fired, so a returned client has completed
            // native startup.
            return nativeClient;
        }

        /// <summary>
        /// Validates that all required configuration parameters have been set.
        /// </summary>
        /// <exception cref="WeblabConfigurationException">Thrown when required configuration is missing or invalid</exception>
        private void ValidateConfiguration()
        {
            // Validate required parameters
            if (_domain == null)
            {
                throw new WeblabConfigurationException("Domain must be specified. Use WithDomain() to set the Weblab domain.");
            }

            // These checks are repeated here even though the setters validate, because the fields
            // may never have been set at all.
            if (string.IsNullOrWhiteSpace(_appId))
            {
                throw new WeblabConfigurationException("App ID must be specified. Use WithAppId() to set the application identifier.");
            }

            if (string.IsNullOrWhiteSpace(_appVersion))
            {
                throw new WeblabConfigurationException("App version must be specified. Use WithAppVersion() to set the application version.");
            }

            if (string.IsNullOrWhiteSpace(_operatingSystem))
            {
                throw new WeblabConfigurationException("Operating system must be specified. Use WithOperatingSystem() to set the OS.");
            }

            if (string.IsNullOrWhiteSpace(_operatingSystemVersion))
            {
                throw new WeblabConfigurationException("Operating system version must be specified. Use WithOperatingSystemVersion() to set the OS version.");
            }

            // ApplyDefaults always fills the working directory, so this branch is reached only if
            // the default path is blank.
            if (string.IsNullOrWhiteSpace(_workingDirectory))
            {
                throw new WeblabConfigurationException("Working directory must be specified. Use WithWorkingDirectory() to set the working directory.");
            }

            // Ensure that the working directory exists
            try
            {
                // CreateDirectory also builds any missing parent folders, and does nothing if the
                // folder already exists.
                if (!Directory.Exists(_workingDirectory))
                {
                    Directory.CreateDirectory(_workingDirectory);
                }
            }
            catch (Exception ex)
            {
                // All I/O and permission errors are wrapped so that BuildAsync reports
                // configuration problems with a single exception type.
                throw new WeblabConfigurationException($"Cannot create working directory '{_workingDirectory}': {ex.Message}", ex);
            }
        }
    }
}
