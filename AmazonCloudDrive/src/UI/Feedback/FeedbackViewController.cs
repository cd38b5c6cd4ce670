/*
 * Creates a FeedbackView for a view model and connects the two in both directions. Close and
 * submit clicks run the model's cancel and submit commands, and star clicks run its rating
 * command. Changes to SelectedRating flow back to the view to repaint the stars. Every
 * subscription is held in one CompositeDisposable, so disposing the controller removes them
 * together.
 */
using AppKit;
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using Amazon.CloudDrive.Helpers;
using ReactiveUI;
using Amazon.CloudDrive.UI.Helpers;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.UI.Feedback
{
    public class FeedbackViewController : NSViewController
    {
        private CompositeDisposable _scope;
        public new FeedbackView View { get; private set; }

        public FeedbackViewController([NullGuard.NullGuardIgnore]FeedbackViewModel feedbackViewModel)
        {            
            if (feedbackViewModel == null)
            {
                throw new ArgumentNullException(nameof(feedbackViewModel));
            }
            // The view is assigned to the base View and then read back into the shadowing typed
            // property, so both refer to the same FeedbackView.
            base.View = new FeedbackView(feedbackViewModel.Title);
            View = base.View as FeedbackView;

            WireFeedbackView(feedbackViewModel);
        }

        private void WireFeedbackView(FeedbackViewModel feedbackViewModel)
        {
            // Disposing any earlier scope first means a second call replaces the old subscriptions
            // instead of adding to them.
            _scope?.Dispose();
            _scope = null;
            _scope = new CompositeDisposable();

            // Button clicks move to ReactiveUI's main-thread scheduler before the command runs;
            // the rating subscription below does not.
            View.CloseButtonClick?.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                feedbackViewModel.CancelCommand.Execute(null);
            }).WithScope(_scope);

            View.SubmitButtonClick?.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                feedbackViewModel.SubmitCommand.Execute(null);
            }).WithScope(_scope);

            View.RatingChanged?.Subscribe(newRating =>
            {
                feedbackViewModel.RatingSelectedCommand.Execute(newRating);
            }).WithScope(_scope);


            feedbackViewModel.ObservableForPropertyValue(x => x.SelectedRating).Subscribe(newRating =>
            {
                // A null rating is sent as 0, which makes the view leave the stars and the submit
                // button unchanged.
                View.UpdateViewOnRatingChange(newRating ?? 0);

            }).WithScope(_scope);

        }

        /// <summary>
        /// Subscriptions are disposed before the view so that no handler runs against a disposed
        /// view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                View?.Dispose();
            }
            _scope = null;
            View = null;
            base.Dispose(disposing);
        }
    }
}
