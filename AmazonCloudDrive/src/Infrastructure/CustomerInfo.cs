/*
 * Holds the signed-in customer's profile and regional endpoints. It also serves as a principal and
 * identity for code that expects those interfaces. Profile fields come from
 * CreateFromPandaProfileResponse, and region and base URI are added later by ParseEndpoints. All
 * setters are private, so these two methods and the UnknownCustomer initializer are the only
 * places values are set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Amazon.Auth.Map.Services.Panda;

#nullable enable
namespace Amazon.CloudDrive.Infrastructure
{
    using Services.CloudDrive;
    using Services.CloudDrive.Model;


    public class CustomerInfo : ICustomerInfo, IPrincipal, IIdentity
    {
        /// <summary>
        /// Fixed placeholder instance whose every field holds a marker string instead of null, for
        /// code that needs a customer object before a real profile is known.
        /// </summary>
        internal static readonly CustomerInfo UnknownCustomer = new CustomerInfo()
        {
            Email = "UNKNOWN_CUSTOMER_EMAIL",
            PostalCode = "UNKNOWN_CUSTOMER_POSTALCODE",
            CustomerId = "UNKNOWN_CUSTOMER",
            Name = "UNKOWN_CUSTOMER_NAME",
            MobileNumber = "UNKNOWN_CUSTOMER_MOBILE_NUMBER",
            ServiceRegion = "UNKNOWN_CUSTOMER_SERVICE_REGION",
            Region = "UNKNOWN_CUSTOMER_REGION",
        };

        public string? Email { get; private set; }
        public string? PostalCode { get; private set; }
        public string? CustomerId { get; private set; }
        public string? MobileNumber { get; private set; }
        public string? Name { get; private set; }
        public string? Region { get; private set; }
        public string? ServiceRegion { get; private set; }
        /// <summary>
        /// Returns false and changes nothing for null input. Region and ServiceRegion are assigned
        /// before the URI is built, so they stay set even when building the URI fails.
        /// </summary>
        public bool ParseEndpoints(GetEndpointsResponse? endpoints)
        {
            if (endpoints != null)
            {
                this.Region = endpoints.countryAtSignup;
                this.ServiceRegion = endpoints.region;

                try
                {
                    // retailUrl is used as the host of an HTTPS URI, so it must be a bare host
                    // name and not a full URL.
                    var ub = new UriBuilder(Uri.UriSchemeHttps, endpoints.retailUrl);

                    // Set the host as given.
                    this.CustomerBaseUri = ub.Uri;
                    return true;
                }
                catch (Exception ex)
                {
                    App.Logger.Error(ex, "error getting customer base uri from {0}", endpoints.retailUrl);
                    throw;
                }
            }

            return false;
        }

        public Uri? CustomerBaseUri { get; private set; }

        [ExcludeFromCodeCoverage]
        public static CustomerInfo CreateFromPandaProfileResponse(PandaGetUserProfileResponse? profile)
        {
            if (profile is null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            // Only identity and contact fields are filled; Region, ServiceRegion and
            // CustomerBaseUri remain null until ParseEndpoints runs.
            return new CustomerInfo()
            {
                CustomerId = profile.user_id,
                Email = profile.email,
                PostalCode = profile.postal_code,
                Name = profile.name,
                MobileNumber = profile.mobile_number
            };
        }

        [ExcludeFromCodeCoverage]
        IIdentity IPrincipal.Identity => this;

        [ExcludeFromCodeCoverage]
        bool IPrincipal.IsInRole(string role) => true;

        [ExcludeFromCodeCoverage]
        string IIdentity.AuthenticationType => "Panda";

        [ExcludeFromCodeCoverage]
        bool IIdentity.IsAuthenticated => !String.IsNullOrWhiteSpace(CustomerId);
    }
}
