/*
 * Base view model for one transfer row of the status popup, generic over the kind of global
 * transfer state. It watches the state's stats counters and the cold-boot state. On each change it
 * recomputes the call-to-action type and the status icon and text, which subclasses shape through
 * abstract icon, text and tab members. One command publishes an intent to open the drive window on
 * the subclass's tab. The other runs the subclass's Action on the thread pool and refuses to start
 * again while a run is in progress.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Autofac;
using NullGuard;

namespace Amazon.CloudDrive.UI.StatusPopup;

public abstract class TransferStateRowViewModel<TGlobalState> : ReactiveLiteObject where TGlobalState : IGlobalTransferState
{
    protected static readonly ImageType ErroredIcon = ImageType.Error;
    protected static readonly ImageType CompletedIcon = ImageType.CompleteGreen;

    private bool _isActionExecuting;
    private CallToAction _actionType;
    private ImageType _statusIcon;
    private string _statusText;

    /// <summary>
    /// GetActionType and the icon and text members are called from this constructor before a
    /// derived constructor body runs. Their overrides must therefore not depend on state that the
    /// derived body assigns.
    /// </summary>
    protected TransferStateRowViewModel(TGlobalState globalState, IColdBootStatus coldBootStatus, IEventService eventService)
    {
        GlobalState = globalState;
        EventService = eventService;
        ColdBootStatus = coldBootStatus;

        OpenTabCommand = new DelegateCommand(OpenTab, _ => true);
        ActionCommand = new DelegateCommand(ExecuteAction, CanExecuteAction);

        // Subscribing first and then computing once gives the row correct values immediately,
        // instead of waiting for the first counter change.
        WireObservables();
        RefreshAction();
        RefreshStatusIconAndText();
    }

    public ICommand OpenTabCommand { get; }
    public ICommand ActionCommand { get; }

    public TGlobalState GlobalState { get; }
    protected IEventService EventService { get; }
    protected IColdBootStatus ColdBootStatus { get; }

    public CallToAction ActionType
    {
        get { return _actionType; }
        private set { this.RaiseAndSetIfChanged(ref _actionType, value); }
    }

    public ImageType StatusIcon
    {
        get { return _statusIcon; }
        protected set { this.RaiseAndSetIfChanged(ref _statusIcon, value); }
    }

    public string StatusText
    {
        get { return _statusText; }
        protected set { this.RaiseAndSetIfChanged(ref _statusText, value); }
    }

    #region Disposable

    /// <summary>
    /// Owns the stats and cold-boot subscription. It is set to null on dispose, so a repeated
    /// Dispose call skips it.
    /// </summary>
    private CompositeDisposable _scope = new();
    

    protected override void Dispose(bool disposing)
    {
        _scope?.Dispose();
        _scope = null;

        base.Dispose(disposing);
    }

    #endregion

    #region Template methods

    protected abstract DriveWindow.Screen TabType { get; }
    protected virtual TransferItemFilter TabFilter => TransferItemFilter.All;
    protected abstract void Action();

    /// <summary>
    /// Retry is offered only when something failed and nothing is still running or queued. For
    /// example, Failed 2, InProgress 0, Queued 0 gives RetryErrored, while Queued 1 gives None.
    /// Canceled, suspended and completed counts have no effect here.
    /// </summary>
    protected virtual CallToAction GetActionType()
    {
        return GlobalState.Stats.FailedCount > 0 &&
               GlobalState.Stats.InProgressCount + GlobalState.Stats.QueuedCount == 0
            ? CallToAction.RetryErrored
            : CallToAction.None;
    }

    protected void UpdateColdBootStatusTextAndIcon()
    {
        StatusIcon = TransferringIcon;
        StatusText = ColdBootingText;
    }
    /// <summary>
    /// Branch order matters. A completed transfer while cold boot is Unknown or InProgress shows
    /// the cold-booting text with the transferring icon, ahead of any completed result. Both
    /// completed outcomes share CompletedText and differ only in icon. When no branch matches, such
    /// as a state that is neither completed nor pending, the previous icon and text stay in place.
    /// </summary>
    protected virtual void UpdateStatusIconAndText()
    {
        if (GlobalState.Completed() && (ColdBootStatus?.ColdBootState == ColdBootState.Unknown || ColdBootStatus?.ColdBootState == ColdBootState.InProgress))
        {
            UpdateColdBootStatusTextAndIcon();
        }
        else if (GlobalState.Completed() && GlobalState.WithoutErrors())
        {
            StatusIcon = CompletedIcon;
            StatusText = CompletedText;
        }
        else if (GlobalState.Completed() && GlobalState.WithErrors())
        {
            StatusIcon = ErroredIcon;
            StatusText = CompletedText;
        }
        else if (GlobalState.Pending())
        {
            StatusIcon = TransferringIcon;
            StatusText = TransferringText;
        }
    }

    protected abstract ImageType TransferringIcon { get; }
    protected abstract string TransferringText { get; }
    protected abstract string CompletedText { get; }
    protected abstract string ColdBootingText { get; }

    #endregion

    #region State refresh

    private void RefreshAction()
    {
        ActionType = GetActionType();
    }

    private void RefreshStatusIconAndText()
    {
        UpdateStatusIconAndText();
    }

    #endregion

    #region Actions

    private void OpenTab(object parameter)
    {
        // TabFilter defaults to All. A subclass can override it to narrow which transfer items the
        // opened tab shows.
        EventService.Publish(new ShowDriveWindowIntent(TabType, DriveWindowLaunchSource.FromStatusPopup, TabFilter));
    }

    private bool CanExecuteAction(object arg)
    {
        // This only blocks overlapping runs; ExecuteAction sets and clears the flag.
        return !_isActionExecuting;
    }

    /// <summary>
    /// async void, so a fault of Action is observed (logged) here rather than thrown to a caller.
    /// _isActionExecuting only stays true while the awaited Action runs, even when it throws.
    /// </summary>
    private async void ExecuteAction(object obj)
    {
        _isActionExecuting = true;
        // Task.Run moves Action off the calling thread. ConfigureAwait(true) resumes on the
        // captured context, so the flag is reset back there.
        await Task.Run(() => Action()).ObserveFaults().ConfigureAwait(true);
        _isActionExecuting = false;
    }

    #endregion // Actions

    #region Events

    /// <summary>
    /// Any change to a stats counter or to the cold-boot state recomputes the action type, the icon
    /// and the text.
    /// </summary>
    private void WireObservables()
    {
        // ToUnit drops each property's value so that seven differently typed streams can be
        // merged. The handler only needs to know that something changed, and it rereads all state
        // itself.
        Observable.Merge(
                GlobalState.Stats.ObservableForPropertyValue(s => s.CanceledCount).ToUnit(),
                GlobalState.Stats.ObservableForPropertyValue(s => s.InProgressCount).ToUnit(),
                GlobalState.Stats.ObservableForPropertyValue(s => s.QueuedCount).ToUnit(),
                GlobalState.Stats.ObservableForPropertyValue(s => s.FailedCount).ToUnit(),
                GlobalState.Stats.ObservableForPropertyValue(s => s.SuspendedCount).ToUnit(),
                GlobalState.Stats.ObservableForPropertyValue(s => s.CompletedCount).ToUnit(),
                ColdBootStatus.ObservableForPropertyValue(s => s.ColdBootState).ToUnit()
            )
            .Subscribe(_ => { RefreshAction(); UpdateStatusIconAndText(); })
            .WithScope(_scope);
    }

    #endregion // Events
}
