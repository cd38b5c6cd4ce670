/*
 * Defines named links to site paths, full URLs or system settings URIs, each tagged with a
 * destination category, and builds per-item links from node, folder, year or story identifiers.
 * Fixed links are shared static instances, and dynamic ones come from static factories that set
 * the private setters through object initializers. The feedback link is assembled at call time
 * from services resolved through Splat's locator, and any failure falls back to the shared photos
 * link.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Amazon.CloudDrive.Infrastructure;
using Splat;
// [nullguard] Auto inserted

namespace Amazon.CloudDrive.Helpers{
    /// <summary>
    /// Setters are private, so instances cannot change outside the class; UrlPath may hold a
    /// relative path or an absolute URI, with UrlQuery kept separate.
    /// </summary>
    public class CloudDriveLink{
        #nullable disable

        public static readonly CloudDriveLink TermsOfUse = new CloudDriveLink { UrlPath = "/photos/desktop/termsofuse", Destination = CloudDriveLinkDestination.TermsOfUse };
        /// <summary>
        /// Unlike its neighbours this entry stores an absolute URL in UrlPath while sharing the
        /// TermsOfUse destination, so code consuming UrlPath cannot assume a leading slash.
        /// </summary>
        public static readonly CloudDriveLink TermsOfUseFlag = new CloudDriveLink { UrlPath = "https://terms.example/cd/tou/flagpage", Destination = CloudDriveLinkDestination.TermsOfUse };
        public static readonly CloudDriveLink PrivacyNotice = new CloudDriveLink { UrlPath = "/photos/desktop/privacy", Destination = CloudDriveLinkDestination.PrivacyNotice };
        public static readonly CloudDriveLink ThirdPartyLicenses = new CloudDriveLink { UrlPath = "/photos/desktop/thirdpartylicenses", Destination = CloudDriveLinkDestination.ThirdPartyLicense };
        public static readonly CloudDriveLink Stories = new CloudDriveLink { UrlPath = "/photos/stories", Destination = CloudDriveLinkDestination.Photos };
        /// <summary>
        /// This is also the fallback instance returned by GetLinkForSendFeedback when building the
        /// feedback URL throws, so changes here alter that fallback too.
        /// </summary>
        public static readonly CloudDriveLink PrimePhotos = new CloudDriveLink { UrlPath = "/photos/all", UrlQuery = "sort=sortDateUploaded", Destination = CloudDriveLinkDestination.Photos };
        public static readonly CloudDriveLink PhotosUpgrade = new CloudDriveLink { UrlPath = "/photos/webview/upgrade", Destination = CloudDriveLinkDestination.Photos };
        public static readonly CloudDriveLink ForgotPassword = new CloudDriveLink { UrlPath = "/photos/desktop/forgotpassword", Destination = CloudDriveLinkDestination.Account };
        public static readonly CloudDriveLink NewAccount = new CloudDriveLink { UrlPath = "/photos/desktop/newuser", Destination = CloudDriveLinkDestination.Account };
        public static readonly CloudDriveLink ManageStorage = new CloudDriveLink { UrlPath = "/photos/storage", Destination = CloudDriveLinkDestination.Account };
        public static readonly CloudDriveLink UpgradePlan = new CloudDriveLink { UrlPath = "/photos/desktop/upgrade", Destination = CloudDriveLinkDestination.Account };
        public static readonly CloudDriveLink Download = new CloudDriveLink { UrlPath = "/photos/desktop", Destination = CloudDriveLinkDestination.Other };
        public static readonly CloudDriveLink WebFiles = new CloudDriveLink { UrlPath = "/clouddrive", UrlQuery = "sf=1", Destination = CloudDriveLinkDestination.Drive };
        public static readonly CloudDriveLink WebPhotos = new CloudDriveLink { UrlPath = "/photos", Destination = CloudDriveLinkDestination.Photos };
        public static readonly CloudDriveLink Help = new CloudDriveLink { UrlPath = "/photos/desktop/help", Destination = CloudDriveLinkDestination.HelpContent };
        public static readonly CloudDriveLink SupportedTypesHelp = new CloudDriveLink { UrlPath = "/gp/help/customer/display.html", UrlQuery = "nodeId=201634590", Destination = CloudDriveLinkDestination.SupportedTypes };
        public static readonly CloudDriveLink LearnMorePrime = new CloudDriveLink { UrlPath = "/prime", Destination = CloudDriveLinkDestination.HelpContent };
        public static readonly CloudDriveLink DesktopPhotosHelp = new CloudDriveLink { UrlPath = "/desktopphotos", Destination = CloudDriveLinkDestination.HelpContent };
        public static readonly CloudDriveLink DesktopDeleteFaq = new CloudDriveLink { UrlPath = "/photos/desktop/deletefaq", Destination = CloudDriveLinkDestination.HelpContent };
        public static readonly CloudDriveLink CloudDriveDeprecationInfo = new CloudDriveLink { UrlPath = "/photos/deprecation-faq", Destination = CloudDriveLinkDestination.HelpContent };
        public static readonly CloudDriveLink SyncDeprecationFaq = new CloudDriveLink { UrlPath = "/photos/deprecation-faq", Destination = CloudDriveLinkDestination.HelpContent };
        /// <summary>
        /// These two entries set only UrlPath, so Destination keeps its default of Other; the
        /// settings selector after '?' lives inside UrlPath, not UrlQuery.
        /// </summary>
        public static readonly CloudDriveLink PhotosSystemPreferencePane = new CloudDriveLink { UrlPath = "x-apple.systempreferences:com.apple.preference.security?Privacy_Photos" };
        public static readonly CloudDriveLink AutomationSystemPreferencePane = new CloudDriveLink { UrlPath = "x-apple.systempreferences:com.apple.preference.security?Privacy_Automation" };

        private const string NoDateWebLinkFilter = "1000";
        /// <summary>
        /// Defaults to empty rather than null so links built through the private constructor never
        /// expose a null path or query unless an initializer sets one.
        /// </summary>
        public string UrlPath { get; private set; } = string.Empty;
        public string UrlQuery { get; private set; } = string.Empty;
        public CloudDriveLinkDestination Destination { get; private set; } = CloudDriveLinkDestination.Other;
        public const string SendFeedbackUrlPath = "/csad/contactus/feedback/CloudDrive/SendFeedbackFormDesktop";

        /// <summary>
        /// Kept private so only this class can create links with object initializers; outside
        /// callers must use the public constructor, which rejects a null path.
        /// </summary>
        private CloudDriveLink(){
        }

        /// <summary>
        /// A link to a path of the site (or a full URL) with the destination it counts under.
        /// </summary>
        public CloudDriveLink(string urlPath, CloudDriveLinkDestination destination){
            // A null path throws immediately; an empty string is accepted, and UrlQuery stays at
            // its empty default because this constructor takes no query.
            UrlPath = urlPath ?? throw new ArgumentNullException(nameof(urlPath));
            Destination = destination;
        }

        /// <summary>
        /// The node id is appended directly with no encoding or validation, so a nodeId of abc
        /// gives /photos/folders/abc and an empty id gives /photos/folders/.
        /// </summary>
        public static CloudDriveLink GetFolderLink(string nodeId){
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            var ret = new CloudDriveLink{UrlPath = "/photos/folders/" +  nodeId, Destination = CloudDriveLinkDestination.PhotosFolder};
            if (ret == null) throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Helpers.CloudDriveLink Amazon.CloudDrive.Helpers.CloudDriveLink::GetFolderLink(System.String)' is null.");
            return ret;
        }
        
        /// <summary>
        /// Both ids are checked before any string is built, and the parent comes first, e.g.
        /// parentId p1 and nodeId n1 give /photos/folders/p1/gallery/n1.
        /// </summary>
        public static CloudDriveLink GetDriveLinkForFiles(string nodeId, string parentId){
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            if (parentId == null) throw new ArgumentNullException(nameof(parentId), "[NullGuard] parentId is null.");
            var ret = new CloudDriveLink{UrlPath = "/photos/folders/" + parentId + "/gallery/" + nodeId, Destination = CloudDriveLinkDestination.PhotosSPV}; // SPV = single photo view
            if (ret == null) throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Helpers.CloudDriveLink Amazon.CloudDrive.Helpers.CloudDriveLink::GetDriveLinkForFiles(System.String,System.String)' is null.");
            return ret;
        }
        
        public static CloudDriveLink GetPrimePhotosLinkForFile(string nodeId){
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            var ret = new CloudDriveLink{UrlPath = "/photos/all/gallery/" + nodeId, Destination = CloudDriveLinkDestination.PhotosSPV}; // SPV = single photo view
            if (ret == null) throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Helpers.CloudDriveLink Amazon.CloudDrive.Helpers.CloudDriveLink::GetPrimePhotosLinkForFile(System.String)' is null.");
            return ret;
        }

        /// <summary>
        /// The year is inserted as its plain integer text with no range check, so zero or a
        /// negative value still produces a path.
        /// </summary>
        public static CloudDriveLink GetThisDayLink(int year){
            var ret = new CloudDriveLink {UrlPath = $"/photos/thisday/{year}", Destination = CloudDriveLinkDestination.Photos};
            if (ret == null) throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Helpers.CloudDriveLink Amazon.CloudDrive.Helpers.CloudDriveLink::GetThisDayLink(System.Int32)' is null.");
            return ret;
        } 
        
        public static CloudDriveLink GetThisDayLink(){
            var ret = new CloudDriveLink {UrlPath = "/photos/thisday/", Destination = CloudDriveLinkDestination.Photos};
            if (ret == null) throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Helpers.CloudDriveLink Amazon.CloudDrive.Helpers.CloudDriveLink::GetThisDayLink()' is null.");
            return ret;
        }

        /// <summary>
        /// Only the story argument is checked; its Id is concatenated as is, and a null Id becomes
        /// an empty segment because string concatenation treats null as empty.
        /// </summary>
        public static CloudDriveLink GetStoryLink(Services.Photos.Model.StoryInfo storyInfo){
            if (storyInfo == null) throw new ArgumentNullException(nameof(storyInfo), "[NullGuard] storyInfo is null.");
            var ret = new CloudDriveLink { UrlPath = "/photos/stories/" + storyInfo.Id, Destination = CloudDriveLinkDestination.Photos};
            if (ret == null) throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Helpers.CloudDriveLink Amazon.CloudDrive.Helpers.CloudDriveLink::GetStoryLink(Amazon.CloudDrive.Services.Photos.Model.StoryInfo)' is null.");
            return ret;
        }

        /// <summary>
        /// Returns a fresh instance with the Feedback destination on success, or the shared
        /// PrimePhotos instance, whose destination is Photos, when any step throws.
        /// </summary>
        public static CloudDriveLink GetLinkForSendFeedback()
        {
            // UrlPath stays at its empty default until the concatenation below succeeds; on
            // failure this instance is discarded.
            var url = new CloudDriveLink { Destination = CloudDriveLinkDestination.Feedback };

            try
            {
                // Lookups are not null-checked; if one yields null, the first member access on it
                // throws and lands in the catch below.
                var env = Locator.Current.GetService<IEnvironment>();
                var customerInfo = Locator.Current.GetService<ICustomerInfo>();
                var appInfo = Locator.Current.GetService<IAppInfo>();
                var accountInfo = Locator.Current.GetService<IAccountInfo>();
                var queryString = GetQueryStringForFeedback(customerInfo, appInfo, env, accountInfo);
                var domainName = GetDomainForFeedback(customerInfo.Region);

                // The result is an absolute https URL stored wholly in UrlPath, leaving UrlQuery
                // empty; the query string is appended exactly as ToQueryString returns it.
                url.UrlPath = string.Concat("https://", domainName, SendFeedbackUrlPath, queryString);
            }
            catch (Exception e)
            {
                App.Logger.Error(e, "Error while getting feedback url. Using Photos homepage");
                // Replaces the local reference with the shared static link rather than editing it,
                // so the fallback never mutates PrimePhotos.
                url = PrimePhotos;
            }

            return url ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Helpers.CloudDriveLink Amazon.CloudDrive.Helpers.CloudDriveLink::GetLinkForSendFeedback()' is null.");
        }

        /// <summary>
        /// The European Union check runs before the switch, so any region it accepts never reaches
        /// the JP or CN cases; every other value gets the default domain.
        /// </summary>
        private static string GetDomainForFeedback(string region){
            if (LocalizationHelper.IsEuropeanUnion(region)){
                return "feedback-eu.example";
            }
            switch (region){
                case "JP":
                    return "feedback-jp.example";
                        
                case "CN":
                    return "feedback-cn.example";
            }
            return "feedback-na.example";
        }

        private static string GetQueryStringForFeedback(ICustomerInfo customerInfo, IAppInfo appInfo, IEnvironment environment, IAccountInfo accountInfo){
            var parameterMap = new NameValueCollection();

            parameterMap["directed_id"] = customerInfo.CustomerId;
            parameterMap["build_version"] = appInfo.Version;
            parameterMap["marketplace"] = environment.DomainProvider.GetMarketplaceId();
            parameterMap["language"] = environment.Localization.AmazonCulture;
            parameterMap["os_version"] = environment.OS;
            parameterMap["application_id"] = appInfo.InternalAppName;
            parameterMap["client_id"] = appInfo.DeviceTypeId;
            // Boolean values are sent through ToString, so they appear as True or False with a
            // capital letter.
            parameterMap["is_prime_customer"] = accountInfo.HasPrimeBenefit.ToString();
            parameterMap["prime_plan_id"] = accountInfo.HasPrimeBenefit.ToString();
            // True only when Plans is non-null and holds at least one entry; the same test guards
            // plan_id below.
            parameterMap["has_subscription"] = ((accountInfo.Plans != null) && accountInfo.Plans.Count > 0).ToString();
            parameterMap["cor"] = customerInfo.Region;
            parameterMap["dsn"] = appInfo.DeviceSerialId;

            if (accountInfo.Plans != null && accountInfo.Plans.Count > 0)
            {
                // Plan ids are joined with a vertical bar, e.g. plans a and b give a|b; the cast
                // selects the string overload of Join.
                parameterMap.Add("plan_id", string.Join("|", (IEnumerable<string>)accountInfo.Plans));
            }

            return parameterMap.ToQueryString();
        }
    }
}
