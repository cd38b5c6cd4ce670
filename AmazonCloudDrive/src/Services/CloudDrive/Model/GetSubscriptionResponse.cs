using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Model properties - do not edit - placeholder for code formatting

    [ExcludeFromCodeCoverage]
    public class GetSubscriptionResponse
    {
        public GetSubscriptionResponse()
        {
        }

        public Subscription subscription { get; set; }
    }

    #endregion Model properties - do not edit - placeholder for code formatting
}
