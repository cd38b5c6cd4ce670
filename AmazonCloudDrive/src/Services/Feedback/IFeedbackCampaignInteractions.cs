using System.Collections.Generic;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Services.Feedback
{
    /// <summary>
    /// Feedback campaigns aim to collect feedback from the user.
    /// They do so by showing a feedback popup in various places.
    /// Interactions record which feedback campaign was last shown to the user, allowing us to
    /// implement a cool-off period, before showing another feedback campaign. 
    /// </summary>
    public interface IFeedbackCampaignInteractions
    {
        /// <summary>
        /// Keyed by campaign identifier; used to hold off the next campaign until the cool-off
        /// period has passed.
        /// </summary>
        IDictionary<string, FeedbackCampaignStats> LatestInteraction { get; set; }
    }
}
