/*
 * Drives the onboarding window. Show picks the page for a given state and returns a task that the
 * Next and Exit commands complete, so the caller awaits the user's outcome. The sync page's
 * IsSyncEnabled is mirrored into the Sync flag of AppMode, and SaveSettings writes that mode and
 * the latest onboarding version back to customer settings. The view model owns the sync page and
 * disposes it along with its own subscriptions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Amazon.CloudDrive.UI.OnboardingWindow;

[ExcludeFromCodeCoverage]
public class OnboardingViewModel : ReactiveLiteObject
{
    private OnboardingState _onboardingState;

    private readonly ICustomerSettings _customerSettings;
    private readonly CompositeDisposable _scope;

    /// <summary>
    /// Shared by every instance. Its OnNext always returns true, so Next completes Show at once for
    /// any state without a dedicated page.
    /// </summary>
    private static readonly PlaceholderPage DefaultPage = new();
    private AppMode _appMode;
    private TaskCompletionSource<bool> _showTcs;
    private readonly IOnboardingInfo _onboardingInfo;

    public OnboardingViewModel([NotNull] ICustomerSettings customerSettings, [NotNull] IOnboardingInfo onboardingInfo, [NotNull] SyncOnboardingPageViewModel syncPage)
    {
        if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
        if (onboardingInfo == null) throw new ArgumentNullException(nameof(onboardingInfo));
        if (syncPage == null) throw new ArgumentNullException(nameof(syncPage));

        _scope = new CompositeDisposable();
        _customerSettings = customerSettings;
        _onboardingInfo = onboardingInfo;
        SyncPage = syncPage;
        CurrentPage = DefaultPage;
        _appMode = _customerSettings.AppMode;

        ExitCommand = new DelegateCommand(Exit, x => true);
        NextCommand = new DelegateCommand(Next, x => true);
        // The subscription is tied to _scope, which Dispose releases, so toggle changes stop
        // reaching AppMode after disposal.
        SyncPage.ObservableForPropertyValue(prop => prop.IsSyncEnabled).Subscribe(ToggleSyncMode).WithScope(_scope);
    }

    public OnboardingState OnboardingState { get => _onboardingState; set => RaiseAndSetIfChanged(ref _onboardingState, value); }

    public OnboardingPageViewModel CurrentPage { get; private set; }
    public SyncOnboardingPageViewModel SyncPage { get; }
    public AppMode AppMode
    {
        get => _appMode;
        set => RaiseAndSetIfChanged(ref _appMode, value);
    }

    public StartupContext Context { get; set; }
        
    public ICommand NextCommand { get; }
    public ICommand ExitCommand { get; }

    public Task<bool> Show(OnboardingState state)
    {
        // A new source is made on each call, so an earlier Show task that is replaced here is left
        // pending.
        _showTcs = new TaskCompletionSource<bool>();
        OnboardingState = state;

        CurrentPage = GetPage(state);
        // The returned task is not awaited; for the sync page it only records the toggle's
        // starting value.
        CurrentPage.OnSelected();

        return _showTcs.Task;
    }

    public void SaveSettings()
    {
        _customerSettings.OnboardingVersion = _onboardingInfo.LatestOnboardingVersion;
        _customerSettings.AppMode = AppMode;
    }

    protected override void Dispose(bool disposing)
    {
        _scope?.Dispose();
        SyncPage.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Sets or clears only the Sync bit and keeps the other mode flags: enabling ORs the bit in,
    /// and disabling ANDs the mode with the bit's complement.
    /// </summary>
    private void ToggleSyncMode([NotNull] bool enabled)
    {
        AppMode = enabled
            ? AppMode | AppMode.Sync
            : AppMode & ~AppMode.Sync;
    }

    private void Next([NotNull] object parameter)
    {
        // If the page's OnNext faulted, its exception is logged and the window stays on the
        // current page, so the user can try again or exit, either of which completes the show task.
        CurrentPage.OnNext().ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                App.Logger.Error(t.Exception, "Onboarding page failed to move on");
                return;
            }

            // A false result keeps the window open on the current page, for example after a folder
            // warning on the sync page.
            if(t.Result)
                _showTcs?.TrySetResult(true);
        });
    }

    private void Exit([NotNull] object parameter)
    {
        // Exit completes Show with true only when the state is Completed. TrySetResult ignores the
        // call if Next already finished the task.
        _showTcs?.TrySetResult(OnboardingState == OnboardingState.Completed);
    }

    [NotNull]
    private OnboardingPageViewModel GetPage(OnboardingState onboardingState)
    {
        // Only SetupSync has a real page; any other state falls back to the placeholder.
        if (onboardingState == OnboardingState.SetupSync)
            return SyncPage;

        return DefaultPage;
    }

    private class PlaceholderPage : OnboardingPageViewModel
    {
        public override Task<bool> OnNext()
        {
            return Task.FromResult(true);
        }

        public override Task<bool> OnSelected()
        {
            return Task.FromResult(true);
        }

    }
}
