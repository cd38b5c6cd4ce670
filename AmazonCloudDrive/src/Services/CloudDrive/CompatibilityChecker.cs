/*
 * Asks a remote update endpoint for the minimum supported OS and .NET versions and compares them
 * with the values reported by the injected environment. The endpoint is read as a JSON object with
 * two optional version keys, and each key that is present is checked in turn. The first version
 * found too low decides the result. Any other outcome yields None, including failed requests,
 * unreadable content and exceptions, which are only logged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.CloudDrive
{
	/// <inheritdoc />
	public class CompatibilityChecker : ICompatibilityChecker
	{
		private readonly HttpClient _client;
		private readonly IEnvironment _env;
		private readonly ILogger _logger;

		/// <summary>
		/// Initializes a new instance of the <see cref="CompatibilityChecker"/> class.
		/// </summary>
		/// <param name="client">Used to fetch the latest compatibility information.</param>
		/// <param name="env">Used to determine operating system and .NET version.</param>
		/// <param name="logger">Used for logging.</param>
		/// <exception cref="ArgumentNullException">Thrown if any argument is <see langword="null" />.</exception>
		[SuppressMessage("Major Code Smell", "S3236:Caller information arguments should not be provided explicitly", Justification = "DI injects the parameters automatically.")]
		public CompatibilityChecker([NotNull] HttpClient client, [NotNull] IEnvironment env, [NotNull] ILogger logger)
		{
			_client = client ?? throw new ArgumentNullException(nameof(client));
			_env = env ?? throw new ArgumentNullException(nameof(env));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		/// <inheritdoc />
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Logging")]
		public async Task<IncompatibilityReason> CheckCompatibility()
		{
			try
			{
				using (var response = await _client.GetAsync("https://updates.example/update/min-supported.update").ConfigureAwait(false))
				{
					if (response.IsSuccessStatusCode)
					{
						// Starts as an empty object so that missing or non-object content leaves
						// no keys, both checks are skipped and the method returns None.
						var compatibilityJson = new JObject();
						if (response.Content != null)
						{
							if (await HttpExtensions.TryReadAsJsonObjectAsync(response.Content).ConfigureAwait(false) is JObject obj)
							{
								compatibilityJson = obj;
							}
						}

						// A missing or empty key skips this check; for example, an OS version of
						// 10.14 against "10.15" returns OS.
						var osVersionJson = compatibilityJson?["CloudDriveMac"]?.ToString();
						// The OS check comes before the .NET check, so when both versions are too
						// low the result is OS.
						if (!string.IsNullOrEmpty(osVersionJson) && _env.OSVersion < new Version(osVersionJson))
						{
							return IncompatibilityReason.OS;
						}

						var dotNetJson = compatibilityJson?["CloudDriveMacDotNet"]?.ToString();
						if (!string.IsNullOrEmpty(dotNetJson) && _env.DotNetVersion < new Version(dotNetJson))
						{
							return IncompatibilityReason.DotNet;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Network errors and version strings that new Version cannot parse end up here, so
				// the caller still gets None.
				_logger.Error(ex, "Error excecuting compatibiltiy check");
			}

			// Also reached when the response has a non-success status code.
			return IncompatibilityReason.None;
		}
	}
}
