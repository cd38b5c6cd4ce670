/*
 * Turns a Panda user profile into the signed-in customer's record and fills in its regions and
 * retail site from the endpoints provider. It then registers the record and that customer's
 * settings stores as constants in the Splat locator and publishes CustomerSettingsAvailableEvent.
 * The stores are JSON files under the app's local storage path, named with the customer id as a
 * prefix, so each customer gets separate files. A static subscription keeps the latest record
 * following endpoint changes. WaitForCustomerInfo lets other code poll until a record exists.
 */
using Amazon.Auth.Map.Services.Panda;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.SecureStorage;
using Amazon.CloudDrive.Mac.Infrastructure.SecureStorage;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.Services.Weblab;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Splat;

namespace Amazon.CloudDrive;

public static class CustomerInfoExtensions
{
    /// <summary>
    /// Endpoints are read into the record before anything is registered, and the event is published
    /// only after every registration, so the customer, settings and campaign services already exist
    /// when the event goes out.
    /// </summary>
    public static void RegisterCustomerAndCustomerSettingsWithAutoFac(this PandaGetUserProfileResponse profile)
    {
        if (profile == null)
        {
            throw new ArgumentNullException(nameof(profile));
        }

        var customerInfo = CustomerInfo.CreateFromPandaProfileResponse(profile);
        ReadEndpointsInto(customerInfo);
        var customerSettings = GetCustomerSettings(customerInfo);
        var campaignInteractionsSettings = GetCampaignInteractions(customerInfo);

        Locator.CurrentMutable.RegisterConstant(customerInfo, typeof(ICustomerInfo));
        Locator.CurrentMutable.RegisterConstant(customerSettings, typeof(ICustomerSettings));
        Locator.CurrentMutable.RegisterConstant(campaignInteractionsSettings, typeof(IFeedbackCampaignInteractions));

        var appSetting = Locator.Current.GetService<IAppSettings>();
        var remoteExperimentHelper = Locator.Current.GetService<IRemoteExperimentHelper>();

        // The encrypted settings provider is registered only when the treatment equals "T1"; with
        // no experiment helper in the locator the null-conditional yields null, so this step is
        // skipped.
        if (remoteExperimentHelper?.GetTreatment(appSetting?.EnableEncryptedCustomerSettings) == "T1")
        {
            var logger = Locator.Current.GetService<Serilog.ILogger>();
            var secureStorage = new MacSecureStorage(logger);
            // The provider gets the locator's Mutable<ICustomerInfo>, not the record built above.
            var encryptedSettingsProvider = new EncryptedSettingsProvider(secureStorage, Locator.Current.GetService<Mutable<ICustomerInfo>>(), logger);
            Locator.CurrentMutable.RegisterConstant(encryptedSettingsProvider, typeof(IEncryptedSettingsProvider));
        }

        App.EventService.Publish(new CustomerSettingsAvailableEvent());
    }

    /// <summary>
    /// The customer's region, service region and retail site come from the account's endpoints:
    /// read from the endpoints provider now (once it has them) and again whenever they change.
    /// </summary>
    private static IDisposable _endpointsSubscription;

    /// <summary>
    /// Returns without subscribing when no EndpointsProvider is registered; otherwise the read
    /// below blocks the caller until the cached endpoints task finishes.
    /// </summary>
    private static void ReadEndpointsInto(ICustomerInfo customerInfo)
    {
        var endpointsProvider = Locator.Current.GetService<EndpointsProvider>();
        if (endpointsProvider == null)
        {
            return;
        }

        void Parse(GetEndpointsResponse endpoints)
        {
            // ParseEndpoints logs a retail address it cannot read; the regions are kept.
            try { customerInfo.ParseEndpoints(endpoints); } catch (Exception) { }
        }

        // Only the customer signed in now follows the changes.
        _endpointsSubscription?.Dispose();
        _endpointsSubscription = endpointsProvider.EndpointsChanging.Subscribe(Parse);
        try
        {
            // A null response passes null Data to Parse, which swallows any exception. If the
            // cache read itself fails, the warning is logged and the subscription still fills the
            // record on the next change.
            Parse(endpointsProvider.GetCachedEndpoints().GetAwaiter().GetResult()?.Data);
        }
        catch (Exception e)
        {
            App.Logger.Warning(e, "The customer's endpoints are not known yet.");
        }
    }

    private static ICustomerSettings GetCustomerSettings(this ICustomerInfo customerInfo)
    {
        var appSettings = Locator.Current.GetService<IAppSettings>();
        // For customer id "A1" this opens "A1-settings.json" in the local storage path.
        return new CustomerSettings(new SettingsDatabase(Path.Combine(App.Info.LocalStoragePath, customerInfo.GetCustomerDatabaseFileName("settings.json"))), appSettings);
    }

    private static IFeedbackCampaignInteractions GetCampaignInteractions(this ICustomerInfo customerInfo)
    {
        var campaignInteractions = new FeedbackCampaignInteractions(new SettingsDatabase(Path.Combine(App.Info.LocalStoragePath, customerInfo.GetCustomerDatabaseFileName("feedback-campaign-interactions.json"))));
        return campaignInteractions;
    }

    public static string GetCustomerDatabaseFileName(this ICustomerInfo customerInfo, string fileName)
    {
        if (customerInfo == null)
        {
            throw new ArgumentNullException(nameof(customerInfo));
        }
        if (fileName == null)
        {
            throw new ArgumentNullException(nameof(fileName));
        }
        // The id is used as it stands, joined to fileName by a hyphen; both arguments are checked
        // for null, but an empty fileName is accepted.
        return $"{customerInfo.CustomerId}-{fileName}";
    }

    /// <summary>
    /// Polls the locator's Mutable&lt;ICustomerInfo&gt; delegate every 200 ms until it returns a
    /// record; cancellation surfaces as OperationCanceledException from either the check or the
    /// delay.
    /// </summary>
    public static async Task<ICustomerInfo> WaitForCustomerInfo(CancellationToken cancellationToken)
    {
        var customerInfoProvider = Locator.CurrentMutable.GetService<Mutable<ICustomerInfo>>();

        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The delegate is called on every pass, so a record registered after the wait began is
            // picked up.
            var customerInfo = customerInfoProvider();
            if (customerInfo is not null)
            {
                return customerInfo;
            }

            await Task.Delay(200, cancellationToken).NoContext();
        }
    }
}
