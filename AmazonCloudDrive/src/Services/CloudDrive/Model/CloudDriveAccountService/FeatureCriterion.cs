namespace Amazon.CloudDrive.Services.CloudDrive.Model.CloudDriveAccountService;

/// <summary>
/// What a feature's availability depends on.
/// </summary>
public enum FeatureCriterion
{
    PREFERENCE, // user toggle
    LOCATION, // by geolocation
    PRIME, // only available to Prime customers
    PRIME_HOUSEHOLD_MEMBER, // only available to Prime HH members
    PLUS, // only available to Plus customers
    BANYAN, // only available when banyan toggle is enabled
    DATA_GENERATION // only available when the data generation pipeline is ready for a customer
}
