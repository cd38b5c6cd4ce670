using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Common base so WindowManager can filter the event stream by type.
    /// </summary>
    public class WindowManagerEvent : ICloudDriveEvent
    {

    }

    /// <summary>
    /// Identifier is null when the service had no view model at publish time; WindowManager then
    /// tracks nothing but still shows the dock icon.
    /// </summary>
    public class WindowOpenEvent : WindowManagerEvent
    {
        public WindowOpenEvent(int? identifier)
        {
            Identifier = identifier;
        }

        /// <summary>
        ///     Unique identifier is determined by <see cref="ReactiveLiteObject" />'s <see cref="object.GetHashCode" />.
        /// </summary>
        public int? Identifier { get; }
    }

    /// <summary>
    /// Null Identifier removes nothing but still triggers the attempt to hide the dock icon.
    /// </summary>
    public class WindowCloseEvent : WindowManagerEvent
    {
        public WindowCloseEvent(int? identifier)
        {
            Identifier = identifier;
        }

        /// <summary>
        ///     Unique identifier is determined by <see cref="ReactiveLiteObject" />'s <see cref="object.GetHashCode" />.
        /// </summary>
        public int? Identifier { get; }
    }
}
