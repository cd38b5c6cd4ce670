/*
 * Names account features alphabetically, with Unknown after that run. The members carry no
 * explicit numbers, so inserting one shifts the value of every member that follows.
 */
using System.Reactive.Linq;

namespace Amazon.CloudDrive.Services.Photos
{
    public enum AccountFeatureName
    {
        AmazonPrints,
        BasicSearch,
        BulkFaceManagement,
        Carousel,
        DevicePersonalization,
        EnhancedSearch,
        ExpeditedShipping,
        FaceManagement,
        FamilyArchive,
        Groups,
        GroupsInvitation,
        Stories,
        ThisDay,
        ThisDayCollage,
        Upsell,
        VoiceSearch,
        Unknown
    }
}
