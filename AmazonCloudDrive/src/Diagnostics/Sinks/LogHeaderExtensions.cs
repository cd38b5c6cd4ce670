using System.Runtime.InteropServices;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    /// <summary>
    /// The facts the log file header reads that the environment and domain provider do not give
    /// themselves (a member of theirs with the same name is used instead).
    /// </summary>
    internal static class LogHeaderExtensions
    {
        extension(IEnvironment environment)
        {
            /// <summary>
            /// The .NET runtime the app runs on.
            /// </summary>
            public string DotNet => RuntimeInformation.FrameworkDescription;
        }

        /// <summary>
        /// The store's country: amazon.example is the US store, amazon.de.example the German one.
        /// </summary>
        public static string GetAmazonOfficalRegion(this IDomainProvider domainProvider)
        {
            var parts = (domainProvider.GetDomain() ?? string.Empty).Split('.');
            return parts.Length > 2 ? parts[1].ToUpperInvariant() : "US";
        }
    }
}
