/*
 * Turns the feature name and state strings that a service returns into enum values, and pairs them
 * in the immutable AccountFeature struct. The response constructor passes each string through
 * GetAccountFeatureName and GetAccountFeatureState. Those methods match the string against private
 * constants with an exact, case-sensitive switch. A string that matches nothing is logged as a
 * warning and maps to Unknown instead of failing, while a null string throws
 * ArgumentNullException.
 */
using System;

namespace Amazon.CloudDrive.Services.Photos
{
    public struct AccountFeature
    {
        /// <summary>
        /// Builds from a deserialized response. It throws if the response is null, and also if its
        /// FeatureName or FeatureState is null, because both conversion methods reject null.
        /// </summary>
        public AccountFeature(Model.AccountFeatureResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            FeatureName = AccountFeatureExtensions.GetAccountFeatureName(response.FeatureName);
            FeatureState = AccountFeatureExtensions.GetAccountFeatureState(response.FeatureState);
        }
        /// <summary>
        /// Sets both values directly with no check, so any enum value is accepted, including
        /// Unknown.
        /// </summary>
        public AccountFeature(AccountFeatureName name, AccountFeatureState state)
        {
            FeatureName = name;
            FeatureState = state;
        }

        public AccountFeatureName FeatureName { get; }
        public AccountFeatureState FeatureState { get; }
    }

    public static class AccountFeatureExtensions
    {
        #region Feature Names
        /// <summary>
        /// Wire values for feature names; they must match the service's strings exactly, because
        /// the switch below compares strings ordinally.
        /// </summary>
        private const string AmazonPrints = "amazon_prints";
        private const string BasicSearch = "basic_search";
        private const string BulkFaceManagement = "bulk_face_management";
        private const string Carousel = "carousel";
        private const string DevicePersonalization = "device_personalization";
        private const string EnhancedSearch = "enhanced_search";
        private const string ExpeditedShipping = "expedited_shipping";
        private const string FaceManagement = "face_management";
        private const string FamilyArchive = "family_archive";
        private const string Groups = "groups";
        private const string GroupsInvitation = "groups_invitation";
        private const string Stories = "stories";
        private const string ThisDay = "this_day";
        private const string ThisDayCollage = "this_day_collage";
        private const string Upsell = "upsell";
        private const string VoiceSearch = "voice_search";
        #endregion

        #region Feature States
        /// <summary>
        /// Wire values for feature states, compared in the same exact way.
        /// </summary>
        private const string Enabled = "enabled";
        private const string Hidden = "hidden";
        private const string Disabled = "disabled";
        #endregion

        public static AccountFeatureName GetAccountFeatureName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Example: "this_day" maps to ThisDay, but "This_Day" or " this_day" matches no case
            // and falls to the default branch.
            switch (name)
            {
                case AmazonPrints: return AccountFeatureName.AmazonPrints;
                case BasicSearch: return AccountFeatureName.BasicSearch;
                case BulkFaceManagement: return AccountFeatureName.BulkFaceManagement;
                case Carousel: return AccountFeatureName.Carousel;
                case DevicePersonalization: return AccountFeatureName.DevicePersonalization;
                case EnhancedSearch: return AccountFeatureName.EnhancedSearch;
                case ExpeditedShipping: return AccountFeatureName.ExpeditedShipping;
                case FaceManagement: return AccountFeatureName.FaceManagement;
                case FamilyArchive: return AccountFeatureName.FamilyArchive;
                case Groups: return AccountFeatureName.Groups;
                case GroupsInvitation: return AccountFeatureName.GroupsInvitation;
                case Stories: return AccountFeatureName.Stories;
                case ThisDay: return AccountFeatureName.ThisDay;
                case ThisDayCollage: return AccountFeatureName.ThisDayCollage;
                case Upsell: return AccountFeatureName.Upsell;
                case VoiceSearch: return AccountFeatureName.VoiceSearch;
                default:
                    // An unmatched name is not an error: the warning records the raw string and
                    // the caller gets Unknown, so one unrecognised value does not stop the rest of
                    // a response from being converted.
                    App.Logger.Warning($"Account Feature '{name}' received from service call is not a known AccountFeatureName to Desktop.");
                    return AccountFeatureName.Unknown;
            }
        }

        public static AccountFeatureState GetAccountFeatureState(string state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            switch (state)
            {
                case Enabled: return AccountFeatureState.Enabled;
                case Hidden: return AccountFeatureState.Hidden;
                case Disabled: return AccountFeatureState.Disabled;
                default:
                    // Same fallback as for names: for example, "Enabled" with a capital letter
                    // logs a warning and yields Unknown.
                    App.Logger.Warning($"{state} received from service call is not a known AccountFeatureState to Desktop.");
                    return AccountFeatureState.Unknown;
            }
        }
    }
}
