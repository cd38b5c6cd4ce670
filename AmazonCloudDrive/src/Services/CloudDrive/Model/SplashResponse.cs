using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Model properties - do not edit - placeholder for code formatting

    [ExcludeFromCodeCoverage]
    public class SplashResponse
    {
        public SplashResponse()
        {
        }

        public string splashtext { get; set; }
        public string splashId { get; set; }
        public string url { get; set; }
    }

    #endregion Model properties - do not edit - placeholder for code formatting
}
