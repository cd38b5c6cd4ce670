using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Feedback;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <summary>
    /// Event Handler for <see cref="FeedbackRequestEvent"/> 
    /// 
    /// This is an implicitly used class. It is used by dependency injection in App.cs.
    /// </summary>
    public class FeedbackRequestEventHandler : AsyncCloudDriveEventHandler<FeedbackRequestEvent>
    {
        private readonly IFeedbackService _feedbackService;

        public FeedbackRequestEventHandler(IFeedbackService feedbackService)
        {
            if (feedbackService == null) throw new ArgumentNullException(nameof(feedbackService));

            _feedbackService = feedbackService;
        }
        
        /// <summary>
        /// The method awaits nothing, so RequestFeedback runs synchronously on the caller.
        /// </summary>
        public override async Task OnNext(FeedbackRequestEvent value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            _feedbackService.RequestFeedback(value.CampaignTrigger);
        }
    }
}
