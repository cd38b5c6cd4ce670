namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// The fixed router address of the cloud service, used before the per-customer endpoints are
    /// known.
    /// </summary>
    public static class ServiceUrlProvider
    {
        private const string CloudDriveRouterServiceHost = "https://drive.example";
        private const string CloudDriveRouterServicePath = "/drive/v1";

        public static string getCloudDriveRouterServiceUrl()
        {
            return CloudDriveRouterServiceHost + CloudDriveRouterServicePath;
        }

        public static string getCloudDriveRouterServicePath()
        {
            return CloudDriveRouterServicePath;
        }
    }
}
