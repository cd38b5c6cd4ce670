/*
 * Shows a single diagnostics window. It builds the window from the Diagnostics storyboard on first
 * use and brings the existing window forward on later calls. The service sets itself as the
 * window's delegate, so when the window closes it disposes both controllers and clears its fields,
 * and the next Show builds a fresh window.
 */
using AppKit;
using Foundation;
using ReactiveUI;
using Splat;

namespace Amazon.CloudDrive.Diagnostics
{
  public class DiagnosticsWindowService : NSObject, IDiagnosticsWindowService, INSWindowDelegate
  {
    private NSWindowController _diagnosticsWindow;
    private DiagnosticsTableViewController _diagnosticsViewController;

    public void Show()
    {
      if (_diagnosticsWindow == null)
      {
        var storyboard = NSStoryboard.FromName("Diagnostics", null);

        this._diagnosticsWindow = storyboard.InstantiateInitialController() as NSWindowController;
        this._diagnosticsViewController = this._diagnosticsWindow.ContentViewController as DiagnosticsTableViewController;
        // The view model is resolved from the Splat locator each time a new window is built.
        this._diagnosticsViewController.ViewModel = Locator.Current.GetService<DiagnosticViewModel>();

        this._diagnosticsWindow.ShowWindow(this);
        this._diagnosticsWindow.Window.Center();
        this._diagnosticsWindow.Window.WeakDelegate = this;
      }
      else
      {
        this._diagnosticsWindow.Window.MakeKeyAndOrderFront(this);
      }
    }
    [Export("windowWillClose:")]
    public void WillClose([JetBrains.Annotations.NotNull] NSNotification notification)
    {
      notification?.Dispose();

      // Clearing both fields after disposal makes the next Show call take the create branch.
      _diagnosticsWindow.Window.WeakDelegate = null;
      this._diagnosticsViewController?.Dispose();
      this._diagnosticsWindow?.Dispose();

      this._diagnosticsViewController = null;
      _diagnosticsWindow = null;
    }

  }
}
