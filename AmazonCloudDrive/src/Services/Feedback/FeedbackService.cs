/*
 * Decides whether to show a feedback campaign and records what the user did with it.
 * RequestFeedback looks up a campaign by trigger, then ShouldShowView runs global checks (feature
 * flag, language, interval since the last shown campaign, device dial-up) before per-campaign
 * checks, and only a failing per-campaign check is stored as an ignored event. SendFeedback and
 * Cancel close a shown campaign by counting it as shown, which restarts the global interval. All
 * counters live in the LatestInteraction dictionary and are persisted by writing the whole
 * dictionary back.
 */
namespace Amazon.CloudDrive.Services.Feedback
{
    using System;
    using System.Linq;
    using Amazon.CloudDrive.Diagnostics;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Infrastructure;
    using Amazon.CloudDrive.Intervals;
    using Amazon.CloudDrive.UI.Feedback;
    using JetBrains.Annotations; 
    using Serilog;
    using Serilog.Events;

    public class FeedbackService : IFeedbackService
    {
        /// <summary>
        /// Matched against AmazonCulture with Contains, so this is a containment test, not an
        /// equality test.
        /// </summary>
        private const string ValidLanguageCode = "en";
        private const string FeedbackCancelledPageName = "FeedbackCancelled";
        private const string FeedbackOpenedPageName = "FeedbackOpened";

        private readonly IFeedbackCampaignInteractions _feedbackCampaignInteractions;
        private readonly IClock _clock;
        private readonly ILogger _log;
        private readonly IFeedbackViewService _feedbackViewService;
        private readonly IFeedbackCampaignSettings _feedbackCampaignSettings;
        private readonly IAppSettings _appSettings;
        private readonly IAppInfo _appInfo;
        private readonly ILocalization _localization;

        public FeedbackService(IFeedbackCampaignInteractions feedbackCampaignInteractions, IClock clock, ILogger log, 
            IFeedbackViewService feedbackViewService, IFeedbackCampaignSettings feedbackCampaignSettings, IAppSettings appSettings, 
            IAppInfo appInfo, ILocalization localization)
        {
            if (feedbackCampaignInteractions == null) throw new ArgumentNullException("feedbackCampaignInteractions", "[NullGuard] feedbackCampaignInteractions is null.");
            if (clock == null) throw new ArgumentNullException("clock", "[NullGuard] clock is null.");
            if (log == null) throw new ArgumentNullException("log", "[NullGuard] log is null.");
            if (feedbackViewService == null) throw new ArgumentNullException("feedbackViewService", "[NullGuard] feedbackViewService is null.");
            if (feedbackCampaignSettings == null) throw new ArgumentNullException("feedbackCampaignSettings", "[NullGuard] feedbackCampaignSettings is null.");
            if (appSettings == null) throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            if (appInfo == null) throw new ArgumentNullException("appInfo", "[NullGuard] appInfo is null.");
            if (localization == null) throw new ArgumentNullException("localization", "[NullGuard] localization is null.");

            _feedbackCampaignInteractions = feedbackCampaignInteractions;
            _clock = clock;
            _log = log;
            _feedbackViewService = feedbackViewService;
            _feedbackCampaignSettings = feedbackCampaignSettings;
            _appSettings = appSettings;
            _appInfo = appInfo;
            _localization = localization;
        }

        /// <summary>
        /// The finally block records the interaction even when adding the metric throws, so a
        /// failed report still raises TimesShown and restarts the interval.
        /// </summary>
        public void SendFeedback(FeedbackResult feedbackResult)
        {
            string campaignName = feedbackResult.Campaign.Name;
            try
            {
                App.AddBusinessMetric(BusinessMetrics.FeedbackResult, feedbackResult.Rating, campaignName);
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Send feedback failed for campaign:{campaignName}, rating: {feedbackResult.Rating}");
            }
            finally
            {
                SaveCampaignInteraction(feedbackResult.Campaign, _clock.Now, false);
            }
        }

        /// <summary>
        /// An unknown trigger returns without a metric or stored state; the opened metric is added
        /// before the view is shown.
        /// </summary>
        public void RequestFeedback([NotNull]string campaignTrigger)
        {
            if (campaignTrigger == null) throw new ArgumentNullException("campaignTrigger", "[NullGuard] campaignTrigger is null.");

            FeedbackCampaign campaign;
            var found = _feedbackCampaignSettings.Campaigns.TryGetValue(campaignTrigger, out campaign);
            if (!found) return;

            if (ShouldShowView(campaign))
            {
                App.AddBusinessMetric(BusinessMetrics.FeedbackResult, 1, campaign.Name, FeedbackOpenedPageName);
                _feedbackViewService.Show(campaign);
            }
        }

        /// <summary>
        /// The checks before IsCampaignEligible leave stored stats untouched, so a request blocked
        /// by the flag, language, interval or dial-up does not count toward NumEventsToIgnore.
        /// </summary>
        private bool ShouldShowView(FeedbackCampaign campaign)
        {
            if (!_appSettings.FeedbackCampaignsEnabled) return false;
            if (!IsValidLanguageCode()) return false;
            if (!HasIntervalElapsed()) return false;
            if (!IsCustomerEligible(campaign)) return false;

            if (!IsCampaignEligible(campaign))
            {
                SaveCampaignInteraction(campaign, _clock.Now, ignoredEvent: true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A date outside StartDate..EndDate and a reached MaxRepeatCount both make ShouldShowView
        /// store another ignored event. Example: with NumEventsToIgnore 2, the first request fails
        /// at EventsIgnored 0 and stores 1, the second fails at 1 and stores 2, and the third
        /// passes.
        /// </summary>
        private bool IsCampaignEligible(FeedbackCampaign campaign)
        {
            var now = _clock.Now;
            var range = new Range<DateTimeOffset>(campaign.StartDate, campaign.EndDate);
            if (!now.IsWithinRange(range)) return false;

            var campaignId = campaign.Id;
            FeedbackCampaignStats interactions;
            _feedbackCampaignInteractions.LatestInteraction.TryGetValue(campaignId, out interactions);

            // Missing stats mean the campaign was never shown or ignored, so TimesShown and
            // EventsIgnored start at zero.
            if (interactions == null)
            {
                interactions = new FeedbackCampaignStats(0, 0, DateTimeOffset.MinValue);
                _feedbackCampaignInteractions.LatestInteraction[campaignId] = interactions;
            }

            if (interactions.TimesShown >= campaign.MaxRepeatCount) return false;
            if (interactions.EventsIgnored < campaign.NumEventsToIgnore) return false;

            return true;
        }

        private bool IsValidLanguageCode()
        {
            return _localization.AmazonCulture.Contains(ValidLanguageCode);
        }

        /// <summary>
        /// The comparison is strict, so a device whose dial-up value equals campaign.DialUpValue is
        /// excluded.
        /// </summary>
        private bool IsCustomerEligible(FeedbackCampaign campaign)
        {
            var dialupValue = _appInfo.DeviceSerialId.ToDialupValue();
            var result = dialupValue < campaign.DialUpValue;
            return result;
        }

        /// <summary>
        /// A cancel is counted like a submitted result: TimesShown rises and LastDateShown becomes
        /// now.
        /// </summary>
        public void Cancel(FeedbackCampaign campaign)
        {
            if (campaign == null) throw new ArgumentNullException("campaign", "[NullGuard] campaign is null.");

            App.AddBusinessMetric(BusinessMetrics.FeedbackResult, 1, campaign.Name, FeedbackCancelledPageName);
            SaveCampaignInteraction(campaign, _clock.Now, false);
        }

        /// <summary>
        /// Works on the dictionary read from LatestInteraction and assigns it back at the end so
        /// the setter persists the change.
        /// </summary>
        private void SaveCampaignInteraction(FeedbackCampaign campaign, DateTimeOffset date, bool ignoredEvent)
        {
            var interactions = _feedbackCampaignInteractions.LatestInteraction;

            FeedbackCampaignStats csi;
            interactions.TryGetValue(campaign.Id, out csi);

            if (csi == null)
                csi = new FeedbackCampaignStats(0, 0, date);

            if (ignoredEvent)
                csi.EventsIgnored += 1;
            else
                csi.TimesShown += 1;

            // LastDateShown is set for ignored events too, while only TimesShown decides whether
            // an entry counts for the global interval.
            csi.LastDateShown = date;

            interactions[campaign.Id] = csi;
            _feedbackCampaignInteractions.LatestInteraction = interactions;
        }

        /// <summary>
        /// Example: last shown on day D with an interval of 30 days allows feedback only strictly
        /// after D plus 30 days; with nothing shown yet the base is DateTimeOffset.MinValue.
        /// </summary>
        private bool HasIntervalElapsed()
        {
            DateTimeOffset nextFeedbackAllowedDate = LatestFeedbackInteractionDate()
                                                     .AddDays(_feedbackCampaignSettings.IntervalBetweenFeedbackCampaignInDays);

            return _clock.Now > nextFeedbackAllowedDate;
        }

        private DateTimeOffset LatestFeedbackInteractionDate()
        {
            // Copies the dictionary before querying it; entries never shown are skipped, and
            // DefaultIfEmpty makes Max return MinValue instead of throwing when no campaign has
            // been shown.
            var timesShown = new System.Collections.Generic.Dictionary<string, FeedbackCampaignStats>(_feedbackCampaignInteractions.LatestInteraction).Values

                .Where(x => x.TimesShown > 0) // only get used interactions
                .Select(i => i.LastDateShown)

                .DefaultIfEmpty(DateTimeOffset.MinValue)
                .Max();

            return timesShown;
        }

    }
}
