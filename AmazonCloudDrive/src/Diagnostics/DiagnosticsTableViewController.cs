/*
 * View controller from the Diagnostics storyboard that exposes its DiagnosticViewModel to bindings
 * under the key viewModel and disposes that model when it is disposed itself.
 */
using AppKit;
using Foundation;
using System;

namespace Amazon.CloudDrive.Diagnostics
{
  [Register("DiagnosticsTableViewController")]
  public class DiagnosticsTableViewController : NSViewController
  {
    private DiagnosticViewModel _diagnosticViewModel;

    public DiagnosticsTableViewController(IntPtr handle) : base(handle)
    {
    }

    [Export("viewModel")]
    public DiagnosticViewModel ViewModel
    {
      get
      {
        return _diagnosticViewModel;
      }
      set
      {
        // The change notifications let bindings on viewModel pick up the replaced model.
        WillChangeValue("viewModel");
        _diagnosticViewModel = value;
        DidChangeValue("viewModel");
      }
    }

    [Outlet]
    private NSTableView tableView { get; set; }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      // Disposing the model here ends its event subscriptions when the controller goes away.
      _diagnosticViewModel?.Dispose();
      _diagnosticViewModel = null;
    }

    private void ReleaseDesignerOutlets()
    {
      if (tableView != null)
      {
        tableView.Dispose();
        tableView = null;
      }
    }
  }
}
