/*
 * Account feature identifiers: the DATA_GENERATION_ prerequisites come first, then the features;
 * inserting a member shifts the implicit numeric value of every member after it.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model.CloudDriveAccountService;

public enum FeatureType
{
    // prerequisite Features
    DATA_GENERATION_FACE_CLUSTERING,
    DATA_GENERATION_COMPLETE_FACE_DETECTION,
    DATA_GENERATION_SENTIMENT,
    DATA_GENERATION_OBJECTS,
    DATA_GENERATION_LOCATION,
    DATA_GENERATION_SEMANTIC,

    // Features
    PEOPLE,
    PLACES,
    RECOGNITION_DEFAULT_OPT_IN,
    THINGS,
    SEMANTIC,
    PHOTOS_FORWARD,
    UNLIMITED_PHOTOS,
    FAMILY_VAULT,
    STORIES,
    COOKIE_CONSENT
}
