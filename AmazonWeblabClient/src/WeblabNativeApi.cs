using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// C# P/Invoke declarations for Weblab Native C API.
    /// </summary>
    internal abstract class WeblabNativeApi
    {
        /// <summary>
        /// The name of the native library to load.
        /// </summary>
        private const string LibraryName = "amazon_weblab_external_plugin";

        
        /// <summary>
        /// Creates and initializes a new AmazonWeblabConfig instance with default values.
        /// </summary>
        /// <returns>Pointer to the created config, or null on failure</returns>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr amazon_weblab_config_create();

        /// <summary>
        /// Sets the Weblab domain configuration.
        /// </summary>
        /// <param name="config">Pointer to a valid AmazonWeblabConfig instance</param>
        /// <param name="domain">The domain configuration to use</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_config_set_domain(IntPtr config, byte domain);

        /// <summary>
        /// Sets the application ID.
        /// </summary>
        /// <param name="config">Pointer to a valid AmazonWeblabConfig instance</param>
        /// <param name="appId">Null-terminated C string containing the application ID</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_config_set_app_id(IntPtr config, string appId);

        /// <summary>
        /// Sets the application version.
        /// </summary>
        /// <param name="config">Pointer to a valid AmazonWeblabConfig instance</param>
        /// <param name="appVersion">Null-terminated C string containing the application version</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_config_set_app_version(IntPtr config, string appVersion);

        /// <summary>
        /// Sets the operating system.
        /// </summary>
        /// <param name="config">Pointer to a valid AmazonWeblabConfig instance</param>
        /// <param name="os">Null-terminated C string containing the operating system name</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_config_set_os(IntPtr config, string os);

        /// <summary>
        /// Sets the operating system version.
        /// </summary>
        /// <param name="config">Pointer to a valid AmazonWeblabConfig instance</param>
        /// <param name="osVersion">Null-terminated C string containing the operating system version</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_config_set_os_version(IntPtr config, string osVersion);

        /// <summary>
        /// Sets the working directory for storing allocation files.
        /// </summary>
        /// <param name="config">Pointer to a valid AmazonWeblabConfig instance</param>
        /// <param name="workingDir">Null-terminated C string containing the working directory path</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_config_set_working_directory(IntPtr config, string workingDir);

        /// <summary>
        /// Sets a custom logger function.
        /// </summary>
        /// <param name="config">Pointer to a valid AmazonWeblabConfig instance</param>
        /// <param name="fn">Custom logger function (can be null to disable logging)</param>
        /// <param name="logLevel">Minimum log level to capture</param>
        /// <param name="context">Optional context pointer passed to logger function</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_config_set_logger(
            IntPtr config, ForeignLoggerFn? fn, AmazonWeblabLogLevel logLevel, IntPtr context);

        /// <summary>
        /// Sets a custom metrics writer function.
        /// </summary>
        /// <param name="config">Pointer to a valid AmazonWeblabConfig instance</param>
        /// <param name="fn">Custom metrics writer function (can be null to disable metrics)</param>
        /// <param name="context">Optional context pointer passed to metrics writer function</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_config_set_metrics_writer(
            IntPtr config, ForeignMetricsWriterFn? fn, IntPtr context);

        /// <summary>
        /// Sets a custom network delegate function.
        /// </summary>
        /// <param name="config">Pointer to a valid AmazonWeblabConfig instance</param>
        /// <param name="fn">Custom network delegate function (can be null to disable network handling)</param>
        /// <param name="context">Optional context pointer passed to network delegate function</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_config_set_network_delegate(
            IntPtr config, ForeignNetworkDelegate? fn, IntPtr context);

        /// <summary>
        /// Sets a custom event subscriber function.
        /// </summary>
        /// <param name="config">Pointer to a valid AmazonWeblabConfig instance</param>
        /// <param name="fn">Custom event subscriber function (can be null to disable event handling)</param>
        /// <param name="context">Optional context pointer passed to event subscriber function</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_config_set_event_subscriber(
            IntPtr config, ForeignEventSubscriber? fn, IntPtr context);

        /// <summary>
        /// Frees the memory allocated for the AmazonWeblabConfig instance.
        /// After this function returns, the pointer is set to null and becomes invalid.
        /// </summary>
        /// <param name="config">Pointer to a pointer to the AmazonWeblabConfig instance to free</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_config_free(ref nint config);

        /// <summary>
        /// Initializes the Weblab client with the specified configuration.
        /// </summary>
        /// <param name="config">Pointer to a valid AmazonWeblabConfig instance</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_c_api_init(IntPtr config);

        /// <summary>
        /// Triggers an experiment and retrieves the treatment value.
        /// Records that the experiment was triggered by the client.
        /// </summary>
        /// <param name="obfuscatedMarketplaceId">Null-terminated C string containing the obfuscated marketplace id</param>
        /// <param name="experimentId">Null-terminated C string containing the experiment identifier</param>
        /// <param name="customerId">Null-terminated C string containing the customer identifier</param>
        /// <param name="sessionId">Null-terminated C string containing the session identifier</param>
        /// <returns>Treatment value on success (0-2), -1 on failure</returns>
        [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_c_api_get_treatment(
            string obfuscatedMarketplaceId, string experimentId, string customerId, string sessionId);

        /// <summary>
        /// Gets a treatment for an experiment without triggering it, and returns a
        /// trigger token that can be used later to record the trigger via
        /// amazon_weblab_c_api_record_trigger.
        /// </summary>
        /// <param name="obfuscatedMarketplaceId">Null-terminated C string containing the obfuscated marketplace id</param>
        /// <param name="experimentId">Null-terminated C string containing the experiment identifier</param>
        /// <param name="customerId">Null-terminated C string containing the customer identifier</param>
        /// <param name="sessionId">Null-terminated C string containing the session identifier</param>
        /// <param name="tokenBuffer">Buffer to write the serialized trigger token into. Must be at
        /// least 3 bytes. On success, the first byte is set to the treatment (same mapping as
        /// amazon_weblab_c_api_get_treatment) and the remaining bytes are an opaque token that
        /// should be passed verbatim to amazon_weblab_c_api_record_trigger.</param>
        /// <param name="bufferLength">Length of the buffer in bytes</param>
        /// <returns>Treatment value (0-2) on success, -1 on failure</returns>
        /// <remarks>
        /// The returned token is valid only until the wrapped treatment's NTD expires. Callers are
        /// responsible for tracking when the token expires (treatment NTD/expiry), keeping the
        /// token alongside the treatment for the experiment they triggered, serializing
        /// affected behaviors that hang off of the experiment treatment, and expiring both
        /// together.
        /// In the unlikely event that a client cohabits in the same host environment and accesses/deletes
        /// the weblab download cache, the token can become compounded if the existing cache is deleted and
        /// subsequently a new cache is populated where the digest changed. If the token is reused (because the
        /// digest did not actually change) but triggered after the treatment NTD expired, the signal can get
        /// lost.
        /// </remarks>
        [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_c_api_get_treatment_no_trigger(
            string obfuscatedMarketplaceId, string experimentId, string customerId, string sessionId,
            byte[] tokenBuffer, UIntPtr bufferLength);

        /// <summary>
        /// Records a trigger for an experiment to Weblab based off of a treatment/token that was obtained
        /// from the amazon_weblab_c_api_get_treatment_no_trigger call.
        /// </summary>
        /// <param name="treatment">Treatment value from a successful get_treatment_no_trigger call</param>
        /// <param name="token">Pointer to the serialized token that was populated by
        /// get_treatment_no_trigger</param>
        /// <param name="tokenLen">Length of the serialized token in bytes</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_c_api_record_trigger(
            int treatment, byte[] token, UIntPtr tokenLen);

        /// <summary>
        /// Flushes the weblab client to ensure all pending operations are completed.
        /// </summary>
        /// <param name="callback">The flush callback function</param>
        /// <param name="callbackArgs">Context pointer passed to the callback</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_c_api_flush(
            ForeignFlushCallback callback, IntPtr callbackArgs);

        /// <summary>
        /// Sets a local override for an experiment, bypassing the normal treatment assignment.
        /// </summary>
        /// <param name="experiment">Null-terminated C string containing the experiment identifier</param>
        /// <param name="treatment">The treatment value (0=Control, 1=T1, 2=T2)</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_c_api_set_local_override(string experiment, int treatment);

        /// <summary>
        /// Removes a local override for an experiment.
        /// </summary>
        /// <param name="experiment">Null-terminated C string containing the experiment identifier</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_c_api_remove_local_override(string experiment);

        /// <summary>
        /// Checks if an experiment has a local override configured.
        /// </summary>
        /// <param name="experiment">Null-terminated C string containing the experiment identifier</param>
        /// <returns>1 if override exists, 0 if not, -1 on failure</returns>
        [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_c_api_has_local_override(string experiment);

        /// <summary>
        /// Completes a network request that was initiated by the network delegate.
        /// </summary>
        /// <param name="networkContext">Pointer to the network context pointer. Set to null after call returns, so ensure this is safely managed.</param>
        /// <param name="statusCode">HTTP status code (0 on error, positive for HTTP status)</param>
        /// <param name="bytesDownloaded">Number of bytes downloaded</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int amazon_weblab_c_api_complete_network_request(
            ref nint networkContext, short statusCode, ulong bytesDownloaded);
    }
}
