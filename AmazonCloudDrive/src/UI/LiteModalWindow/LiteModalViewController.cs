/*
 * Connects a lite modal view to its view model. A hyperlink click publishes a
 * LaunchCloudDriveLinkIntent carrying the view model's link and id. A primary click notifies the
 * view model and then closes the hosting window.
 */
using System;
using System.Reactive.Disposables;

using AppKit;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.LiteModalWindow;
using Amazon.CloudDrive.UI.Intents;

using NullGuard;

namespace Amazon.CloudDrive.UI.LiteModalWindow
{
    public class LiteModalViewController : NSViewController
    {
        private CompositeDisposable _scope;
        private readonly ILiteModalViewModel _vm;

        [AllowNull]
        public new LiteModalView View { get; private set; }

        public LiteModalViewController ([AllowNull] ILiteModalViewModel vm)
        {
            if (vm == null) throw new ArgumentNullException(nameof(vm));

            _vm = vm;
            base.View = new LiteModalView(vm);
            // The cast succeeds because base.View was just set to a LiteModalView; the typed
            // property saves casts later.
            this.View = base.View as LiteModalView;

            WireEvents();
        }

        private void WireEvents ()
        {
            _scope = new CompositeDisposable();

            this.View.HyperLinkButtonClick.Subscribe(_ => {
                App.EventService.Publish(new LaunchCloudDriveLinkIntent(_vm.HyperLink, _vm.LiteModalViewGuid));
            }).WithScope(_scope);

            // The view model is told first, then the window closes; the null checks let this run
            // even when the view has no window.
            this.View.PrimaryButtonClick.Subscribe(_ => {
                _vm.PrimaryButtonClick();
                this.View?.Window?.Close();
            }).WithScope(_scope);
        }

        /// <summary>
        /// Subscriptions are released before the view is disposed, and View is cleared so later
        /// access yields null.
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
