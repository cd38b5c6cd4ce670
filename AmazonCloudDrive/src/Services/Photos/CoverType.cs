/*
 * Cover types; Single comes first and is the default value 0.
 */
namespace Amazon.CloudDrive.Services.Photos
{
    public enum CoverType
    {
        Single,
        Left,
        Right,
        TopRight,
        BottomRight
    }
}
