/*
 * Hosts a FileNameConflictView and forwards its input to the view model. Each of the three action
 * buttons calls the matching view model method, then closes the view's window if it has one. The
 * checkbox only copies its current state into DoNotAskAgainChecked. All four subscriptions sit in
 * one CompositeDisposable that Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using AppKit;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab
{
    public class FileNameConflictViewController : NSViewController
    {
        public FileNameConflictViewController(FileNameConflictViewModel vm)
        {
            this._vm = vm.IfNull(nameof(vm));
            base.View = new FileNameConflictView(this._vm);
            // The new View property hides the base one; reading base.View back keeps both pointing
            // at the same view instance.
            View = base.View as FileNameConflictView;
            WireEvents();
        }

        private void WireEvents()
        {
            this._scope = new CompositeDisposable();

            View.SaveAsNewFileButtonClick.Subscribe(_ =>
                {
                    this._vm.SaveAsNewFileButtonClick();
                    // The view model is notified before the window closes. If the view is not in a
                    // window, nothing is closed.
                    View.Window?.Close();
                })
                .WithScope(this._scope);

            View.IgnoreButtonClick.Subscribe(_ =>
                {
                    this._vm.IgnoreButtonClick();
                    View.Window?.Close();
                })
                .WithScope(this._scope);

            View.ReplaceButtonClick.Subscribe(_ =>
                {
                    this._vm.ReplaceButtonClick();
                    View.Window?.Close();
                })
                .WithScope(this._scope);

            View.DoNotAskAgainCheckboxClick.Subscribe(_ =>
                {
                    // The state is copied rather than toggled, so the view model always matches
                    // what the checkbox shows after a click.
                    this._vm.DoNotAskAgainChecked = View.IsDoNotAskAgainChecked;
                })
                .WithScope(this._scope);
        }

        public new FileNameConflictView View { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._scope?.Dispose();
                View?.Dispose();
            }

            // The references are cleared whether or not disposing is true.
            this._scope = null;
            View = null;

            base.Dispose(disposing);
        }

        private CompositeDisposable _scope;
        private readonly FileNameConflictViewModel _vm;
    }
}
