/*
 * Holds the terms-of-use and status strings returned for an account.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class GetAccountInfoResponse
    {
        public string TermsOfUse { get; set; }
        public string Status { get; set; }
    }
}
