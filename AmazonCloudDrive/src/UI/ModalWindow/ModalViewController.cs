/*
 * Connects a ModalView to its view model. Hyperlink clicks publish a LaunchCloudDriveLinkIntent
 * with the view model's link and id. Primary clicks notify the view model and close the window.
 * Dismiss checkbox clicks copy the checkbox state into the view model.
 */
using System;
using System.Reactive.Disposables;

using AppKit;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.ModalWindow;
using Amazon.CloudDrive.UI.Intents;

using NullGuard;

namespace Amazon.CloudDrive.UI.ModalWindow
{
    public class ModalViewController : NSViewController
    {
        private CompositeDisposable _scope;
        private readonly IModalViewModel _vm;

        [AllowNull]
        public new ModalView View { get; private set; }

        public ModalViewController ([AllowNull] IModalViewModel vm)
        {
            if (vm == null) throw new ArgumentNullException(nameof(vm));

            _vm = vm;
            // The cast on the next line succeeds because base.View is set to a ModalView here.
            base.View = new ModalView(vm);
            this.View = base.View as ModalView;

            WireEvents();
        }

        private void WireEvents ()
        {
            _scope = new CompositeDisposable();

            this.View.HyperLinkButtonClick.Subscribe(_ =>
            {
                App.EventService.Publish(new LaunchCloudDriveLinkIntent(_vm.HyperLink, _vm.ModalViewGuid));
            }).WithScope(_scope);

            // Closes the window after the view model handles the click; a missing window is
            // tolerated.
            this.View.PrimaryButtonClick.Subscribe(_ =>
            {
                _vm.PrimaryButtonClick();
                this.View?.Window?.Close();
            }).WithScope(_scope);

            // Each checkbox click copies the view's current IsDismissChecked into the view model,
            // so the model follows the box as the user toggles it.
            this.View.DismissCheckboxClick.Subscribe(_ =>
            {
                _vm.IsDismissChecked = this.View.IsDismissChecked;
            }).WithScope(_scope);
        }

        /// <summary>
        /// Releases the subscriptions and the view, and clears View so later access yields null.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                this.View?.Dispose();
            }

            _scope = null;
            this.View = null;

            base.Dispose(disposing);
        }
    }
}
