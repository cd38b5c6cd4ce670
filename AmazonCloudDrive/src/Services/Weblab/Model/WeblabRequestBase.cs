/*
 * Holds the fields shared by requests; each of the four string values is tagged with the query
 * parameter name it maps to.
 */
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.Weblab.Model
{
    [ExcludeFromCodeCoverage(Justification = "Model class. Required to call Weblab's API.")]
    public abstract class WeblabRequestBase
    {
        [QueryParameter("session-id")]
        public string SessionId { get; set; }

        [QueryParameter("marketplace-id")]
        public string MarketplaceId { get; set; }

        [QueryParameter("directed-id")]
        public string DirectedId { get; set; }

        [QueryParameter("stage")]
        public string Stage { get; set; }

        /// <summary>
        /// Carries no QueryParameter attribute, unlike the other four properties.
        /// </summary>
        public NameValueCollection Headers { get; set; }
    }
}
