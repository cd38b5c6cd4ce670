/*
 * Holds the state behind the feedback panel: the campaign title, the selected star rating, and
 * three commands that the controller runs. Submit builds a FeedbackResult from the campaign and
 * the rating and sends it to the feedback service. Cancel reports the campaign to the service's
 * Cancel. Both then call the close action supplied by the creator.
 */
using System;
using System.Windows.Input;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.UI.Commands;
using Serilog;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Feedback
{
    public class FeedbackViewModel : ReactiveLiteObject
    {
        private readonly FeedbackCampaign _feedbackCampaign;
        private readonly IFeedbackService _feedbackService;
        private readonly Action _closeAction;
        private readonly ILogger _log;
        private int? _selectedRating;

        public FeedbackViewModel([NullGuard.NullGuardIgnore] FeedbackCampaign feedbackCampaign,
            [NullGuard.NullGuardIgnore] IFeedbackService feedbackService,
            Action closeAction,
            [NullGuard.NullGuardIgnore] ILogger log)
        {
            // All four dependencies throw on null here, so the command handlers never check them.
            _feedbackCampaign = feedbackCampaign ?? throw new ArgumentNullException(nameof(feedbackCampaign));
            _feedbackService = feedbackService ?? throw new ArgumentNullException(nameof(feedbackService));
            _closeAction = closeAction ?? throw new ArgumentNullException(nameof(closeAction));
            _log = log ?? throw new ArgumentNullException(nameof(log));

            Title = feedbackCampaign.Title;
            // Each command's can-execute check returns true, so the model never blocks a command;
            // the view's disabled submit button is the only gate before a rating is chosen.
            SubmitCommand = new DelegateCommand(Submit, _ => true);
            CancelCommand = new DelegateCommand(Cancel, _ => true);
            RatingSelectedCommand = new DelegateCommand(RatingSelected, _ => true);
        }

        public string Title { get; }

        [CanBeNull]
        public int? SelectedRating
        {
            get => _selectedRating;
            set => RaiseAndSetIfChanged(ref _selectedRating, value);
        }

        public ICommand CancelCommand { get; }
        public ICommand SubmitCommand { get; }

        public ICommand RatingSelectedCommand { get; }

        private void Submit(object _)
        {
            try
            {
                // A missing rating is sent as 0. Any exception from building or sending the result
                // is logged and swallowed, so _closeAction still runs and the panel closes in both
                // cases.
                var result = new FeedbackResult(_feedbackCampaign, _selectedRating ?? 0);
                _feedbackService.SendFeedback(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Failed to send feedback.");
            }
            _closeAction();
        }

        private void Cancel(object _)
        {
            // Unlike Submit, an exception from Cancel skips _closeAction and reaches the caller.
            _feedbackService.Cancel(_feedbackCampaign);
            _closeAction();
        }

        private void RatingSelected(object which)
        {
            // The argument's string form is parsed, so the boxed int 3 from the view becomes 3. A
            // value that does not parse is ignored, and a null argument throws on ToString.
            if (Int32.TryParse(which.ToString(), out var selectedStar))
            {
                SelectedRating = selectedStar;
                // The change notification is raised again explicitly after the setter for every
                // successful selection.
                RaisePropertyChanged(nameof(SelectedRating));
            }
        }
    }
}
