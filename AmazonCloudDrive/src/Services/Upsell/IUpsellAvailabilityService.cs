/*
 * Returns a bool telling whether the upsell window should be displayed.
 */
namespace Amazon.CloudDrive.Services.Upsell
{
    public interface IUpsellAvailabilityService
    {
        bool ShouldDisplayUpsellWindow();
    }
}
