using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Weblab native client implementation that uses the Rust FFI bindings.
    /// </summary>
    internal class WeblabNativeClient : WeblabNativeApi, IWeblabNativeClient
    {
        private readonly WeblabClientConfiguration _configuration;
        private readonly object _syncLock = new();

        private IntPtr _configHandle;
        private bool _disposed;

        /// <summary>
        /// Stored delegates to prevent garbage collection while native code holds function pointers.
        /// </summary>
        private ForeignLoggerFn? _loggerDelegate;
        private ForeignMetricsWriterFn? _metricsDelegate;
        private ForeignNetworkDelegate? _networkDelegate;
        private ForeignEventSubscriber? _eventDelegate;

        /// <summary>
        /// Event for receiving log messages from the Weblab native layer.
        /// </summary>
        internal event EventHandler<WeblabLogEventArgs>? LogReceived;

        /// <summary>
        /// Event for receiving metrics from the Weblab native layer.
        /// </summary>
        internal event EventHandler<WeblabMetricEventArgs>? MetricReceived;

        /// <summary>
        /// Event for network requests that need to be handled.
        /// </summary>
        internal event EventHandler<WeblabNetworkRequestEventArgs>? NetworkRequestNeeded;

        /// <summary>
        /// Event for client initialization completion notifications.
        /// </summary>
        internal event EventHandler? ClientInitialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="WeblabNativeClient"/> class.
        /// </summary>
        /// <param name="configuration">The client configuration.</param>
        /// <exception cref="ArgumentNullException">Thrown when configuration is null.</exception>
        internal WeblabNativeClient(WeblabClientConfiguration configuration)
        {
            // Null configuration is rejected before any native call, so no native handle exists
            // yet and no cleanup is needed on this path.
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

            // Only non-Weblab exceptions get wrapped; a WeblabNativeClientException from the setup
            // steps passes through unchanged, and in that case the handle was already freed by
            // InitializeNativeConfiguration's own catch.
            try
            {
                InitializeNativeConfiguration();
            }
            catch (Exception ex) when (ex is not WeblabNativeClientException)
            {
                // Clean up on failure
                Cleanup();
                throw new WeblabConfigurationException("Failed to setup Weblab configuration.", ex);
            }
        }

        /// <summary>
        /// Initializes the native configuration with the provided settings.
        /// </summary>
        private void InitializeNativeConfiguration()
        {
            // Create native configuration
            _configHandle = amazon_weblab_config_create();
            // A zero handle means the native create call failed; every later setter would receive
            // it, so construction stops here.
            if (_configHandle == IntPtr.Zero)
            {
                throw new WeblabConfigurationException("Failed to create native Weblab configuration.");
            }

            // Any failed setter or callback registration frees the handle here, so a
            // half-configured native configuration never outlives the constructor.
            try
            {
                // Set basic configuration
                SetConfigurationValue(() =>
                    amazon_weblab_config_set_domain(_configHandle, (byte)_configuration.Domain),
                    "Failed to set domain");

                SetConfigurationValue(() =>
                    amazon_weblab_config_set_app_id(_configHandle, _configuration.AppId),
                    "Failed to set app ID");

                SetConfigurationValue(() =>
                    amazon_weblab_config_set_app_version(_configHandle, _configuration.AppVersion),
                    "Failed to set app version");

                SetConfigurationValue(() =>
                    amazon_weblab_config_set_os(_configHandle, _configuration.OperatingSystem),
                    "Failed to set operating system");

                SetConfigurationValue(() =>
                    amazon_weblab_config_set_os_version(_configHandle, _configuration.OperatingSystemVersion),
                    "Failed to set operating system version");

                SetConfigurationValue(() =>
                    amazon_weblab_config_set_working_directory(_configHandle, _configuration.WorkingDirectory),
                    "Failed to set working directory");

                // Setup callbacks
                SetupCallbacks();
            }
            catch
            {
                // Clean up configuration on failure
                if (_configHandle != IntPtr.Zero)
                {
                    amazon_weblab_config_free(ref _configHandle);
                    // Zeroed again after the free so that Cleanup and the finalizer see no handle
                    // and do not free it a second time.
                    _configHandle = IntPtr.Zero;
                }
                throw;
            }
        }

        /// <summary>
        /// Sets up all callback functions with the native layer.
        /// </summary>
        private void SetupCallbacks()
        {
            // Setup logger callback - must create delegate and pass it as function pointer
            _loggerDelegate = OnLogReceived;
            // The delegate is kept in a field because native code stores only a function pointer;
            // if the delegate were collected, a later log callback would jump into freed memory.
            // The same applies to the three registrations below.
            SetConfigurationValue(() =>
                amazon_weblab_config_set_logger(_configHandle, _loggerDelegate, _configuration.LogLevel, IntPtr.Zero),
                "Failed to set logger callback");


            // Setup metrics writer callback - must create delegate and pass it as function pointer
            _metricsDelegate = OnMetricReceived;
            SetConfigurationValue(() =>
                amazon_weblab_config_set_metrics_writer(_configHandle, _metricsDelegate, IntPtr.Zero),
                "Failed to set metrics writer callback");

            // Setup network delegate callback - must create delegate and pass it as function pointer
            _networkDelegate = OnNetworkRequestNeeded;
            SetConfigurationValue(() =>
                amazon_weblab_config_set_network_delegate(_configHandle, _networkDelegate, IntPtr.Zero),
                "Failed to set network delegate callback");

            // Setup event subscriber callback - must create delegate and pass it as function pointer
            _eventDelegate = OnEventOccurred;
            SetConfigurationValue(() =>
                amazon_weblab_config_set_event_subscriber(_configHandle, _eventDelegate, IntPtr.Zero),
                "Failed to set event subscriber callback");
        }

        /// <summary>
        /// Initializes the client with the native Weblab C API.
        /// </summary>
        internal void Initialize()
        {
            // Must run after construction: it consumes the handle built by
            // InitializeNativeConfiguration. Any nonzero result is treated as failure and passed
            // on as the error code.
            var result = amazon_weblab_c_api_init(_configHandle);
            if (result != 0)
            {
                throw new WeblabInitializationException("Failed to initialize Weblab client.", result);
            }
        }

        /// <summary>
        /// Gets treatment for the specified request.
        /// </summary>
        /// <param name="request">The treatment request parameters.</param>
        /// <returns>The treatment result.</returns>
        /// <exception cref="ArgumentNullException">Thrown when request is null.</exception>
        /// <exception cref="ArgumentException">Thrown when request parameters are invalid.</exception>
        /// <exception cref="WeblabTreatmentException">Thrown when treatment retrieval fails.</exception>
        public WeblabTreatmentResult GetTreatment(WeblabTreatmentRequest request)
        {
            // Validation runs before the disposed check, so a bad request reports an argument
            // error even on a disposed client.
            ValidateRequest(request);
            ThrowIfDisposed();

            // Native calls are serialised under one lock; Dispose frees the handle under the same
            // lock, so a call cannot overlap the free.
            lock (_syncLock)
            {
                var treatment = amazon_weblab_c_api_get_treatment(
                    request.ObfuscatedMarketplaceId,
                    request.ExperimentId,
                    request.CustomerId,
                    request.SessionId);

                // Zero and positive values are treatment numbers; only negative values are error
                // codes.
                if (treatment < 0) // Negative values indicate errors
                {
                    throw new WeblabTreatmentException(
                        $"Failed to get treatment for experiment '{request.ExperimentId}'.",
                        request.ExperimentId, treatment);
                }

                return new WeblabTreatmentResult
                {
                    Treatment = treatment,
                    ExperimentId = request.ExperimentId
                };
            }
        }

        /// <summary>
        /// Gets treatment with token for the specified request without triggering.
        /// </summary>
        /// <param name="request">The treatment request parameters.</param>
        /// <returns>The treatment result with token.</returns>
        /// <exception cref="ArgumentNullException">Thrown when request is null.</exception>
        /// <exception cref="ArgumentException">Thrown when request parameters are invalid.</exception>
        /// <exception cref="WeblabTreatmentException">Thrown when treatment retrieval fails.</exception>
        public WeblabTreatmentWithTokenResult GetTreatmentWithToken(WeblabTreatmentRequest request)
        {
            ValidateRequest(request);
            ThrowIfDisposed();

            // The token buffer is a fresh 1024-byte array for each call, and the whole array
            // becomes the token whatever the native side actually wrote, so WeblabToken.Length is
            // always 1024 here.
            lock (_syncLock)
            {
                // Allocate buffer for token
                var tokenBuffer = new byte[1024];

                var treatment = amazon_weblab_c_api_get_treatment_no_trigger(
                    request.ObfuscatedMarketplaceId,
                    request.ExperimentId,
                    request.CustomerId,
                    request.SessionId,
                    tokenBuffer,
                    (nuint)tokenBuffer.Length);

                if (treatment < 0) // Negative values indicate errors
                {
                    throw new WeblabTreatmentException(
                        $"Failed to get treatment with token for experiment '{request.ExperimentId}'.",
                        request.ExperimentId, treatment);
                }

                return new WeblabTreatmentWithTokenResult
                {
                    Treatment = treatment,
                    ExperimentId = request.ExperimentId,
                    Token = new WeblabToken(tokenBuffer)
                };
            }
        }

        /// <summary>
        /// Records a trigger for the specified treatment using a token.
        /// </summary>
        /// <param name="treatment">The treatment to record as triggered.</param>
        /// <param name="token">The token obtained from <see cref="GetTreatmentWithToken"/>.</param>
        /// <exception cref="ArgumentNullException">Thrown when token is null.</exception>
        /// <exception cref="WeblabTriggerException">Thrown when trigger recording fails.</exception>
        public void RecordTrigger(int treatment, WeblabToken token)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            ThrowIfDisposed();

            lock (_syncLock)
            {
                // The token bytes and their length go to native code exactly as returned by
                // GetTreatmentWithToken; the token holds the same array, not a copy.
                var result = amazon_weblab_c_api_record_trigger(
                    treatment,
                    token.GetUnderlyingArray(),
                    (nuint)token.Length);

                if (result != 0)
                {
                    throw new WeblabTriggerException(
                        $"Failed to record trigger for treatment {treatment}.",
                        treatment, result);
                }
            }
        }

        /// <summary>
        /// Flushes the Weblab queue asynchronously.
        /// </summary>
        /// <returns>A task that represents the asynchronous flush operation.</returns>
        public Task FlushAsync()
        {
            ThrowIfDisposed();

            var tcs = new TaskCompletionSource<bool>();
            // The handle keeps the TaskCompletionSource reachable while native code holds only its
            // IntPtr; it is freed exactly once, either in the callback or on a failure path below.
            var tcsHandle = GCHandle.Alloc(tcs);
            GCHandle callbackHandle = default;

            try
            {
                // Create a native callback delegate that will complete the task
                ForeignFlushCallback callback = (IntPtr args) =>
                {
                    // Runs on whatever thread native code uses. The handle is freed before
                    // SetResult so that continuations run after the native reference is gone.
                    var handle = GCHandle.FromIntPtr(args);
                    var taskCompletionSource = (TaskCompletionSource<bool>)handle.Target!;
                    handle.Free();
                    callbackHandle.Free();

                    // Always successful completion - no error information available
                    taskCompletionSource.SetResult(true);
                };
                callbackHandle = GCHandle.Alloc(callback);

                lock (_syncLock)
                {
                    // The callback delegate is not stored in a field; callbackHandle keeps it alive
                    // until native code calls it.
                    var result = amazon_weblab_c_api_flush(callback, GCHandle.ToIntPtr(tcsHandle));
                    if (result != 0)
                    {
                        // A nonzero result means native code will never call back, so the handle
                        // is freed here and the exception goes to the caller instead of an
                        // unfinished task.
                        tcsHandle.Free();
                        callbackHandle.Free();
                        throw new WeblabFlushException("Failed to initiate flush operation.", result);
                    }
                }

                return tcs.Task;
            }
            catch
            {
                // IsAllocated is checked because the nonzero-result branch has already freed the
                // handle before throwing into this catch.
                if (tcsHandle.IsAllocated)
                {
                    tcsHandle.Free();
                }
                if (callbackHandle.IsAllocated)
                {
                    callbackHandle.Free();
                }
                throw;
            }
        }

        /// <summary>
        /// Sets a local override for the specified experiment.
        /// </summary>
        /// <param name="experimentId">The unique identifier for the experiment.</param>
        /// <param name="treatment">The treatment to override to.</param>
        /// <exception cref="ArgumentException">Thrown when experimentId is null, empty, or whitespace.</exception>
        /// <exception cref="WeblabOverrideException">Thrown when setting the override fails.</exception>
        public void SetLocalOverride(string experimentId, int treatment)
        {
            if (string.IsNullOrWhiteSpace(experimentId))
            {
                throw new ArgumentException("Experiment ID cannot be null or whitespace.", nameof(experimentId));
            }

            ThrowIfDisposed();

            lock (_syncLock)
            {
                var result = amazon_weblab_c_api_set_local_override(experimentId, treatment);
                if (result != 0)
                {
                    throw new WeblabOverrideException(
                        $"Failed to set local override for experiment '{experimentId}'.",
                        experimentId, result);
                }
            }
        }

        /// <summary>
        /// Removes a local override for the specified experiment.
        /// </summary>
        /// <param name="experimentId">The unique identifier for the experiment.</param>
        /// <exception cref="ArgumentException">Thrown when experimentId is null, empty, or whitespace.</exception>
        /// <exception cref="WeblabOverrideException">Thrown when removing the override fails (including when no override exists).</exception>
        public void RemoveLocalOverride(string experimentId)
        {
            if (string.IsNullOrWhiteSpace(experimentId))
            {
                throw new ArgumentException("Experiment ID cannot be null or whitespace.", nameof(experimentId));
            }

            ThrowIfDisposed();

            lock (_syncLock)
            {
                var result = amazon_weblab_c_api_remove_local_override(experimentId);
                if (result != 0)
                {
                    throw new WeblabOverrideException(
                        $"Failed to remove local override for experiment '{experimentId}'.",
                        experimentId, result);
                }
            }
        }

        /// <summary>
        /// Checks whether a local treatment override is active for the specified experiment.
        /// </summary>
        /// <param name="experimentId">The unique identifier for the experiment to check.</param>
        /// <returns>True if a local override is active; false otherwise.</returns>
        /// <exception cref="ArgumentException">Thrown when experimentId is null, empty, or whitespace.</exception>
        public bool HasLocalOverride(string experimentId)
        {
            if (string.IsNullOrWhiteSpace(experimentId))
            {
                throw new ArgumentException("Experiment ID cannot be null or whitespace.", nameof(experimentId));
            }

            ThrowIfDisposed();

            lock (_syncLock)
            {
                var result = amazon_weblab_c_api_has_local_override(experimentId);
                // Any positive result means an override exists; zero and negative results,
                // including native errors, both read as false.
                return result > 0;
            }
        }

        private static int CompleteNetworkRequest(ref IntPtr networkContext, short statusCode, ulong bytesDownloaded)
        {
            return amazon_weblab_c_api_complete_network_request(ref networkContext, statusCode, bytesDownloaded);
        }

        /// <summary>
        /// Sets up internal network handling with the provided HttpClient.
        /// </summary>
        /// <param name="httpClient">The HttpClient to use for network requests.</param>
        internal void SetupInternalNetworkHandling(HttpClient httpClient)
        {
            // Each call adds another handler, so calling this twice downloads every file twice.
            // The handler blocks the native callback thread until the download completes.
            NetworkRequestNeeded += (sender, eventArgs) =>
            {
                HandleNetworkRequestInternallyAsync(
                    httpClient,
                    eventArgs.Url,
                    eventArgs.FilePath,
                    new Dictionary<string, string>(eventArgs.Headers),
                    eventArgs.NetworkContext).GetAwaiter().GetResult();
            };
        }

        #region Native Callback Handlers

        /// <summary>
        /// Handles log messages from the native Weblab layer.
        /// </summary>
        private void OnLogReceived(AmazonWeblabLoggerArgs args, IntPtr context)
        {
            // With no subscriber the batch is skipped entirely and the native pointers are never
            // read.
            if (LogReceived == null)
            {
                return;
            }

            try
            {
                for (var i = 0; i < (int)args.LogsLen; i++)
                {
                    // Entries sit back to back in native memory, so entry i is found at Logs + i *
                    // struct size; for example, with 16-byte entries the third entry is at offset
                    // 32.
                    var logPtr = IntPtr.Add(args.Logs, i * Marshal.SizeOf<AmazonWeblabLogC>());
                    var logC = Marshal.PtrToStructure<AmazonWeblabLogC>(logPtr);
                    // A null native message becomes an empty string, so subscribers never receive
                    // null.
                    var message = Marshal.PtrToStringAnsi(logC.Message) ?? string.Empty;

                    // Format the message with component information
                    var formattedMessage = $"[WeblabNativeClient][Core][{logC.Level}] {message}";

                    var eventArgs = new WeblabLogEventArgs
                    {
                        Level = logC.Level,
                        Message = formattedMessage
                    };

                    LogReceived.Invoke(this, eventArgs);
                }
            }
            catch (Exception ex)
            {
                // Re-throw as a callback exception for proper handling
                throw new WeblabCallbackException("Failed to process log messages from Weblab Rust core.", ex);
            }
        }

        /// <summary>
        /// Handles metrics from the native Weblab layer.
        /// </summary>
        private void OnMetricReceived(AmazonWeblabMetricsWriterArgs args, IntPtr context)
        {
            // With no subscriber, metrics and their dimension maps are never parsed.
            if (MetricReceived == null)
            {
                return;
            }

            try
            {
                for (var i = 0; i < (int)args.MetricsLen; i++)
                {
                    var metricPtr = IntPtr.Add(args.Metrics, i * Marshal.SizeOf<AmazonWeblabMetricC>());
                    var metricC = Marshal.PtrToStructure<AmazonWeblabMetricC>(metricPtr);

                    var metricType = Marshal.PtrToStringAnsi(metricC.MetricType) ?? string.Empty;
                    // Dimensions are wrapped read-only so subscribers cannot change the map handed
                    // to other subscribers.
                    var dimensions = ParseMapBuf(metricC.Dimensions);

                    var eventArgs = new WeblabMetricEventArgs
                    {
                        MetricType = metricType,
                        Value = metricC.Value,
                        Dimensions = new ReadOnlyDictionary<string, string>(dimensions)
                    };

                    MetricReceived.Invoke(this, eventArgs);
                }
            }
            catch (Exception ex)
            {
                // Re-throw as a callback exception for proper handling
                throw new WeblabCallbackException("Failed to process metrics from Weblab Rust core.", ex);
            }
        }

        /// <summary>
        /// Handles network requests from the native Weblab layer.
        /// </summary>
        private void OnNetworkRequestNeeded(AmazonWeblabNetworkDelegateArgs args, IntPtr context)
        {
            // With no subscriber, native code gets no completion call for this request from this
            // class.
            if (NetworkRequestNeeded == null)
            {
                return;
            }

            try
            {
                // Null native strings become empty strings; the internal handler then answers them
                // with status 400.
                var url = Marshal.PtrToStringAnsi(args.Url) ?? string.Empty;
                var filePath = Marshal.PtrToStringAnsi(args.FilePath) ?? string.Empty;
                var headers = ParseMapBuf(args.Headers);

                var eventArgs = new WeblabNetworkRequestEventArgs
                {
                    Url = url,
                    FilePath = filePath,
                    Headers = headers,
                    NetworkContext = args.Context
                };

                NetworkRequestNeeded.Invoke(this, eventArgs);
            }
            catch (Exception ex)
            {
                // Re-throw as a network exception for proper handling
                throw new WeblabNetworkException("Failed to process network request callback from Weblab Rust core.", ex);
            }
        }

        /// <summary>
        /// Handles network requests needed by the native client.
        /// </summary>
        /// <param name="httpClient">The HttpClient to use for making network requests.</param>
        /// <param name="url">The URL to request.</param>
        /// <param name="filePath">The destination file path to save the response or content to.</param>
        /// <param name="headers">The HTTP headers to include in the request.</param>
        /// <param name="networkContext">The network context for tracking the request.</param>
        private static async Task HandleNetworkRequestInternallyAsync(
            HttpClient httpClient,
            string url,
            string filePath,
            Dictionary<string, string> headers,
            IntPtr networkContext)
        {
            var statusCode = 0;
            long bytesDownloaded = 0;

            try
            {
                // Missing URL or path still completes the native request, with 400 and zero bytes,
                // so native code is not left waiting.
                if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(filePath))
                {
                    // Complete with error status for invalid arguments
                    var context = networkContext;
                    CompleteNetworkRequest(ref context, 400, 0); // 400 Bad Request for invalid URL or file path
                    return;
                }

                // Use the injected HttpClient or create a temporary one
                var clientToUse = httpClient;
                var shouldDisposeClient = false;

                // A null client gets a temporary HttpClient that is disposed in the finally block
                // below; a supplied client is never disposed here.
                if (clientToUse == null)
                {
                    clientToUse = new HttpClient();
                    shouldDisposeClient = true;
                }

                try
                {
                    using var request = new HttpRequestMessage(HttpMethod.Get, url);

                    // Add headers
                    foreach (var header in headers)
                    {
                        // Headers are added without validation so values from native code pass
                        // through as given; a header the request collection refuses is dropped
                        // silently.
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }

                    var response = await clientToUse.SendAsync(request);
                    // The status is recorded before the success check, so non-success responses
                    // still reach native completion with their real code and zero bytes.
                    statusCode = (int)response.StatusCode;

                    if (response.IsSuccessStatusCode)
                    {
                        try
                        {
                            // Ensure the directory exists for the file path
                            var directory = Path.GetDirectoryName(filePath);
                            // An empty directory name means the path has no directory part, so the
                            // file is created in the current directory.
                            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                            {
                                Directory.CreateDirectory(directory);
                            }

                            // Check if the response is gzipped
                            if (response.Content.Headers.ContentEncoding?.Contains("gzip") == true)
                            {
                                // Decompress gzipped content
                                using var contentStream = await response.Content.ReadAsStreamAsync();
                                using var gzipStream = new GZipStream(contentStream, CompressionMode.Decompress);
                                using var fileStream = File.Create(filePath);
                                await gzipStream.CopyToAsync(fileStream);
                                // The count reported is the size of the file written, which after
                                // decompression is larger than the number of bytes received.
                                bytesDownloaded = fileStream.Length;
                            }
                            else
                            {
                                // Save content directly to file without decompressing
                                using var contentStream = await response.Content.ReadAsStreamAsync();
                                using var fileStream = File.Create(filePath);
                                await contentStream.CopyToAsync(fileStream);
                                bytesDownloaded = fileStream.Length;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any file-system failure is wrapped here; the outer catch then
                            // completes the native request as failed.
                            throw new IOException(
                                $"Failed to write downloaded content to file '{filePath}'. This may be due to insufficient permissions, disk space, or invalid path.",
                                ex);
                        }
                    }
                }
                finally
                {
                    // Only dispose the client if we created it
                    if (shouldDisposeClient)
                    {
                        clientToUse?.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                // Network request failed - native completion below still runs, with no status
                // and no bytes
                statusCode = 0;
                bytesDownloaded = 0;
            }

            // Call native completion function to notify Rust that the request is done
            try
            {
                var context = networkContext;
                // The status code is narrowed to short, which holds all standard HTTP codes. A
                // local copy is passed by ref so that the caller's context value is not changed.
                CompleteNetworkRequest(ref context, (short)statusCode, (ulong)bytesDownloaded);
            }
            catch (Exception ex)
            {
                throw new WeblabNetworkException(
                    $"Failed to complete network request for URL '{url}' with status {statusCode}",
                    url, statusCode, ex);
            }
        }

        /// <summary>
        /// Handles event notifications from the native Weblab layer.
        /// </summary>
        private void OnEventOccurred(IntPtr context)
        {
            // Every native event is reported as ClientInitialized; the context is not inspected.
            ClientInitialized?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Validates the treatment request.
        /// </summary>
        /// <param name="request">The request to validate.</param>
        private static void ValidateRequest(WeblabTreatmentRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // All four identifiers are required and are checked in order; the first one that fails
            // is reported, each under the parameter name "request".
            if (string.IsNullOrWhiteSpace(request.ObfuscatedMarketplaceId))
            {
                throw new ArgumentException("Obfuscated marketplace ID cannot be null or whitespace.", nameof(request));
            }

            if (string.IsNullOrWhiteSpace(request.ExperimentId))
            {
                throw new ArgumentException("Experiment ID cannot be null or whitespace.", nameof(request));
            }

            if (string.IsNullOrWhiteSpace(request.CustomerId))
            {
                throw new ArgumentException("Customer ID cannot be null or whitespace.", nameof(request));
            }

            if (string.IsNullOrWhiteSpace(request.SessionId))
            {
                throw new ArgumentException("Session ID cannot be null or whitespace.", nameof(request));
            }
        }

        /// <summary>
        /// Parses a native MapBuf into a .NET dictionary.
        /// </summary>
        /// <param name="mapBuf">The native map buffer.</param>
        /// <returns>The parsed dictionary.</returns>
        private static Dictionary<string, string> ParseMapBuf(MapBuf mapBuf)
        {
            var result = new Dictionary<string, string>();
            try
            {
                for (var i = 0; i < (int)mapBuf.Len; i++)
                {
                    // Entries are laid out contiguously; entry i is at Data + i *
                    // sizeof(MapEntry).
                    var entryPtr = IntPtr.Add(mapBuf.Data, i * Marshal.SizeOf<MapEntry>());
                    var entry = Marshal.PtrToStructure<MapEntry>(entryPtr);

                    var key = Marshal.PtrToStringAnsi(entry.Key);
                    var value = Marshal.PtrToStringAnsi(entry.Value) ?? string.Empty;

                    // Entries with null or blank keys are dropped. When a key repeats, the later
                    // value overwrites the earlier one.
                    if (!string.IsNullOrWhiteSpace(key))
                    {
                        result[key] = value;
                    }
                }
            }
            catch (Exception ex)
            {
                // Re-throw as a callback exception for proper handling
                throw new WeblabCallbackException("Failed to parse map buffer from Weblab Rust core.", ex);
            }

            return result;
        }

        /// <summary>
        /// Sets a configuration value using the provided action.
        /// </summary>
        /// <param name="configAction">The action to perform.</param>
        /// <param name="errorMessage">The error message if the action fails.</param>
        private static void SetConfigurationValue(Func<int> configAction, string errorMessage)
        {
            try
            {
                var result = configAction();
                if (result != 0)
                {
                    // A nonzero native result becomes an exception carrying that code; the filter
                    // below lets this exception pass without being wrapped again.
                    throw new WeblabConfigurationException($"{errorMessage} (Error code: {result})", result);
                }
            }
            catch (Exception ex) when (ex is not WeblabConfigurationException)
            {
                throw new WeblabConfigurationException($"{errorMessage}: {ex.Message}", ex);
            }
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Throws if the client has been disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new WeblabClientDisposedException();
            }
        }

        /// <summary>
        /// Disposes the Weblab client and cleans up native resources.
        /// </summary>
        public void Dispose()
        {
            // This first check avoids taking the lock on repeat calls; the second check inside the
            // lock handles two threads disposing at once.
            if (_disposed)
            {
                return;
            }

            lock (_syncLock)
            {
                if (_disposed)
                {
                    return;
                }

                Cleanup();
                // The flag is set only after Cleanup succeeds, so if Cleanup throws, a later
                // Dispose can try again.
                _disposed = true;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleans up native resources.
        /// </summary>
        private void Cleanup()
        {
            if (_configHandle != IntPtr.Zero)
            {
                amazon_weblab_config_free(ref _configHandle);
                _configHandle = IntPtr.Zero;
            }

            // Clear delegate references
            _loggerDelegate = null;
            _metricsDelegate = null;
            _networkDelegate = null;
            _eventDelegate = null;
        }

        /// <summary>
        /// Finalizer to ensure native resources are cleaned up.
        /// </summary>
        ~WeblabNativeClient()
        {
            // The finalizer frees the handle without the lock; it runs only when no managed
            // reference remains.
            Cleanup();
        }

        #endregion
    }
}
