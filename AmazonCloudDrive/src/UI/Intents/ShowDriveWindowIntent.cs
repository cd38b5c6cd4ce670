using Amazon.CloudDrive.UI.DriveWindow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to show drive window.
/// </summary>
public class ShowDriveWindowIntent : UserIntentEvent
{
    /// <summary>
    /// The parameterless constructor is kept for callers that create the intent by reflection.
    /// </summary>
    [UsedImplicitly]
    public ShowDriveWindowIntent()
    {
    }

    /// <summary>
    /// Defaults of All and year 0 keep callers short. A year of 0 means no year was given.
    /// </summary>
    public ShowDriveWindowIntent(Screen screen, DriveWindowLaunchSource launchSource, TransferItemFilter filter = TransferItemFilter.All, int thisDaySelectedYear = 0)
    {
        Screen = screen;
        LaunchSource = launchSource;
        Filter = filter;
        ThisDaySelectedYear = thisDaySelectedYear;
    }

    public Screen Screen { get; set; }

    public TransferItemFilter Filter { get; set; }

    public DriveWindowLaunchSource LaunchSource { get; set; }

    /// <summary>
    /// Year to select initially by <see cref="MultipleMonthSliderViewModel"/> for <see cref="ThisDayView"/>.
    /// </summary>
    public int ThisDaySelectedYear { get; set; }
}
