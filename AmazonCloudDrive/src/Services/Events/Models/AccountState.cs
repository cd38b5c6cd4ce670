/*
 * Quota state of an account: over quota or quota available.
 */
namespace Amazon.CloudDrive.Services.Events.Models;

public enum AccountState
{
    OverQuota,
    QuotaAvailable
}
