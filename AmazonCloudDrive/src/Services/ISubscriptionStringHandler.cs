/*
 * Supplies display strings for expired-subscription and over-quota message, title and button.
 */
namespace Amazon.CloudDrive.Services;

public interface ISubscriptionStringHandler
{
    string GetSubscriptionExpiredMessage();
    string GetSubscriptionOverQuotaMessage();
    string GetSubscriptionOverQuotaTitle();
    string GetSubscriptionOverQuotaButtonText();
}
