/*
 * Conditional event handler keys backed by long; the two quota handlers each have an End
 * counterpart.
 */
namespace Amazon.CloudDrive.Services.Events;

public enum ConditionalEventHandlerKey : long
{
    OversaturatedUploadQueueEventHandler,
    OverQuotaEventHandler,
    OverQuotaEventHandlerEnd,
    NearQuotaEventHandler,
    NearQuotaEventHandlerEnd,
}
