namespace Amazon.CloudDrive.Services.Photos
{
    /// <summary>
    /// The thumbnail size (the service's viewBox value) fetched for each place in a cover.
    /// </summary>
    public static class CoverTypeExtensions
    {
        public static string ThumbnailSize(this CoverType coverType)
        {
            switch (coverType)
            {
                case CoverType.Single:
                    return "320,320";
                case CoverType.Left:
                case CoverType.Right:
                    return "160,320";
                default:
                    return "160,160";
            }
        }
    }
}
