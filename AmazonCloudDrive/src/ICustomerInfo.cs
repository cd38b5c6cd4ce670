/*
 * Combines customer profile fields with IPrincipal and IIdentity, so one object serves as both
 * principal and identity. It also parses an endpoints response into a bool result and exposes a
 * base URI.
 */
using System;
using System.Security.Principal;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive
{
    public interface ICustomerInfo : IPrincipal, IIdentity
    {
        /// <summary>
        /// IIdentity also declares Name, and a single public Name property in an implementing class
        /// satisfies both members.
        /// </summary>
        string Name { get; }

        string Email { get; }

        string PostalCode { get; }

        string CustomerId { get; }

        string MobileNumber { get; }

        string Region { get; }

        string ServiceRegion { get; }

        bool ParseEndpoints(GetEndpointsResponse endpoints);
        
        Uri CustomerBaseUri { get; }
    }
}
