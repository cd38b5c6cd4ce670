using System;

namespace Amazon.CloudDrive.Services;

/// <summary>
/// Manager that returns various subscription content
/// </summary>
public class SubscriptionStringHandler : ISubscriptionStringHandler
{
    /// <summary>
    /// The plan flag is read on every call and never cached, so the texts follow the account's
    /// current plan.
    /// </summary>
    private readonly IAccountInfo _accountInfo;

    /// <summary>
    /// Constructor
    /// </summary>
    public SubscriptionStringHandler(IAccountInfo accountInfo)
    {
        // Null is rejected here so the getters can read the account flag with no check.
        _accountInfo = accountInfo ?? throw new ArgumentNullException(nameof(accountInfo));
    }

    /// <summary>
    /// Gets the message shown when the trial subscription has expired
    /// </summary>
    /// <returns>The trial expired message</returns>
    public string GetSubscriptionExpiredMessage()
    {
        // The expired-trial text is the same for every plan, so it does not use the account.
        return Resources.Strings.clouddrive_desktop_notification_trialexpired_message;
    }

    /// <summary>
    /// Gets the over quota message, depending on whether the account has unlimited photos
    /// </summary>
    /// <returns>The over quota message</returns>
    public string GetSubscriptionOverQuotaMessage()
    {
        // The message, title and button all branch on the same flag, so one notice always shows
        // texts for a single plan.
        return _accountInfo.HasUnlimitedPhotos
            ? Resources.Strings.clouddrive_desktop_notification_overquota_unlimitedphotos_message
            : Resources.Strings.clouddrive_desktop_notification_overquota_freetier_message;
    }

    /// <summary>
    /// Gets the over quota title, depending on whether the account has unlimited photos
    /// </summary>
    /// <returns>The over quota title</returns>
    public string GetSubscriptionOverQuotaTitle()
    {
        return _accountInfo.HasUnlimitedPhotos
            ? Resources.Strings.clouddrive_desktop_notification_overquota_unlimitedphotos_title
            : Resources.Strings.clouddrive_desktop_notification_overquota_freetier_title;
    }

    /// <summary>
    /// Gets the over quota button text, depending on whether the account has unlimited photos
    /// </summary>
    /// <returns>The over quota button text</returns>
    public string GetSubscriptionOverQuotaButtonText()
    {
        return _accountInfo.HasUnlimitedPhotos
            ? Resources.Strings.clouddrive_desktop_notification_overquota_unlimitedphotos_button
            : Resources.Strings.clouddrive_desktop_notification_overquota_freetier_button;
    }
}
