/*
 * Shows the near-quota upsell dialog in response to a NearQuotaEvent, no more often than a
 * persisted repeat schedule allows. OnNext first asks the trigger state whether a showing is due.
 * It then runs TryShowUpsellWindow through a one-slot semaphore. That method checks the app-wide
 * switch, the EU switch and the account's Upsell feature, shows the dialog, and only then records
 * success in the trigger state. Failures inside the attempt are logged and swallowed, so a dialog
 * that throws leaves the trigger state untouched and a later event can try again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.UI.UpsellWindow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.EventHandlers;

/// <summary>
/// Event Handler for <see cref="NearQuotaEvent"/> 
/// 
/// This is an implicitly used class. It is used by dependency injection in App.cs.
/// </summary>
[UsedImplicitly]
public sealed class NearQuotaEventHandler : AsyncCloudDriveEventHandler<NearQuotaEvent>
{
    /// <summary>
    /// Single-slot semaphore shared by every OnNext call on this instance, so at most one upsell
    /// attempt holds it at a time.
    /// </summary>
    private readonly SemaphoreSlim _execLock;
    private readonly ICustomerSettings _customerSettings;
    private readonly IAppSettings _appSettings;
    private readonly ILocalization _localization;
    private readonly IUpsellWindowService _upsellWindowService;
    private readonly PersistedRepeatableTriggerState _triggerState;

    // Values for persisted settings values
    public static readonly TimeSpan DaysUntilNextDisplay = TimeSpan.FromDays(30);
    /// <summary>
    /// These two spans, the 30-day one above and this 90-day one, are handed to the trigger state
    /// along with both keys and the clock; CanRepeat is judged against them.
    /// </summary>
    public static readonly TimeSpan DaysUntilFinalAttempt = TimeSpan.FromDays(90);

    const UpsellType UpsellTypeMetric = UpsellType.NearQuota;
    const ConditionalEventHandlerKey PreviousShownKey = ConditionalEventHandlerKey.NearQuotaEventHandler;
    const ConditionalEventHandlerKey FinalDateKey = ConditionalEventHandlerKey.NearQuotaEventHandlerEnd;
    

    public NearQuotaEventHandler(
        ICustomerSettings customerSettings,
        IAppSettings appSettings,
        ILocalization localization,
        IUpsellWindowService upsellWindowService,
        IClock clock
    )
    {
        if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
        if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
        if (localization == null) throw new ArgumentNullException(nameof(localization));
        if (upsellWindowService == null) throw new ArgumentNullException(nameof(upsellWindowService));
        if (clock == null) throw new ArgumentNullException(nameof(clock));
            
        _execLock = new SemaphoreSlim(1);
        _customerSettings = customerSettings;
        _appSettings = appSettings;
        _localization = localization;
        _upsellWindowService = upsellWindowService;
        // Built once per handler, so every CanRepeat and TriggerSucceeded call goes through this
        // one instance and the same customer settings.
        _triggerState = new PersistedRepeatableTriggerState(
            customerSettings,
            PreviousShownKey,
            FinalDateKey,
            DaysUntilNextDisplay,
            DaysUntilFinalAttempt,
            clock);
    }

    public override async Task OnNext(NearQuotaEvent value)
    {
        if (value == null) throw new ArgumentNullException(nameof(value));

        // Checked before the lock is involved, so an event that is not due returns without
        // touching the semaphore.
        if (CanRepeat())
        {
            // Runs the attempt under _execLock through RunIfAvailable, with 0 as its last
            // argument. The try/catch inside logs an exception from the dialog, so it does not
            // surface from OnNext.
            await LimitedConcurrentExecution
                .RunIfAvailable(
                    _execLock,
                    async () =>
                    {
                        try
                        {
                            await TryShowUpsellWindow().ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            App.Logger.Error(ex, $"An error occurred while trying to display the upsell ({nameof(NearQuotaEventHandler)}) window.");
                        }
                    },
                    0)
                .ConfigureAwait(false);
        }
    }

    private void Succeeded()
    {
        _triggerState.TriggerSucceeded();
    }

    bool CanRepeat()
    {
        return _triggerState.CanRepeat();
    }

    private async Task TryShowUpsellWindow()
    {
        if (!_appSettings.UpsellWindowEnabled)
        {
            return;
        }

        // The upsell window is disabled in the EU depending on an app config setting.
        if (_localization.IsEuropeanUnion && !_appSettings.UpsellEnabledInEuropeanUnion)
        {
            return;
        }

        // TryGetValue is given Disabled as its fallback, and a false return also maps to Disabled,
        // so an account without the Upsell feature never sees the window.
        var state = _customerSettings.AccountFeatures.TryGetValue(AccountFeatureName.Upsell, out var currentState, AccountFeatureState.Disabled)
            ? currentState
            : AccountFeatureState.Disabled; // If we don't have the upsell feature then we shouldn't show the upsell window.
        
        if (state == AccountFeatureState.Enabled)
        {
            await _upsellWindowService.ShowDialog(UpsellType.NearQuota).ConfigureAwait(false);

            // Reached only after ShowDialog completes; an early return above or an exception skips
            // it, leaving the schedule as it was.
            Succeeded();
        }
    }
}
