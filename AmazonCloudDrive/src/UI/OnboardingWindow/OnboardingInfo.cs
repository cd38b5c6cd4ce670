/*
 * Answers two startup questions from state fetched on demand: whether the stored onboarding
 * version matches the current flow version, and whether a valid sync folder exists. Both delegates
 * are invoked on every property read, so each answer reflects the settings and folder at that
 * moment rather than at construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Amazon.CloudDrive.UI.OnboardingWindow;

public class OnboardingInfo : IOnboardingInfo
{
    private readonly Mutable<ICustomerSettings> _getCustomerSettings;
    private readonly Mutable<IAppSyncFolder> _getSyncFolder;

    /// <summary>
    /// Version of the onboarding flow. Bump this up when a new one is added.
    /// </summary>
    public static readonly int LatestOnboardingVersion = 2;

    [ExcludeFromCodeCoverage]
    int IOnboardingInfo.LatestOnboardingVersion => LatestOnboardingVersion;

    public bool IsOnboardingComplete
    {
        get
        {
            // A missing settings object yields null, and null never equals the latest version, so
            // absent settings count as incomplete. A stored 1 against a latest of 2 also returns
            // false, so onboarding is offered again.
            var settingsVersion = _getCustomerSettings()?.OnboardingVersion;
            return settingsVersion == LatestOnboardingVersion;
        }
    }

    public bool IsSyncConfigured
    {
        get
        {
            var appSyncFolder = _getSyncFolder();
            // A null folder counts as not configured.
            var syncFolderExists = appSyncFolder?.ExistsAndValid() ?? false;
            return syncFolderExists;
        }
    }

    public OnboardingInfo([NotNull]Mutable<ICustomerSettings> customerSettings, [NotNull] Mutable<IAppSyncFolder> syncFolder)
    {
        if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
        if (syncFolder == null) throw new ArgumentNullException(nameof(syncFolder));
        _getCustomerSettings = customerSettings;
        _getSyncFolder = syncFolder;
    }
}
