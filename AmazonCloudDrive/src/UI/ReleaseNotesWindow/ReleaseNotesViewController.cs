/*
 * Hosts a ReleaseNotesView built from the given view model and event service, after rejecting null
 * arguments, and disposes that view when it is itself disposed. The View property hides the base
 * one and returns the base view cast to ReleaseNotesView.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Services;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.ReleaseNotesWindow
{
    public class ReleaseNotesViewController : NSViewController
    {
        public ReleaseNotesViewController([NotNull] ReleaseNotesViewModel viewModel, [NotNull] IEventService eventService)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }
            base.View = new ReleaseNotesView(viewModel, eventService);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the controller disposes the hosted view, which in turn ends its
                // close-button subscription.
                View?.Dispose();
            }
            base.Dispose(disposing);
        }

        public new ReleaseNotesView View => (ReleaseNotesView)base.View;
    }
}
