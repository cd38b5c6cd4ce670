using Amazon.CloudDrive.UI.UpsellWindow;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating the user's plan should be shown: the upsell window for the given reason, or
/// the manage storage page when no upsell is offered.
/// </summary>
public class ShowYourPlanIntent : UserIntentEvent
{
    public ShowYourPlanIntent(UpsellType upsellType)
    {
        UpsellType = upsellType;
    }

    public UpsellType UpsellType { get; }
}
