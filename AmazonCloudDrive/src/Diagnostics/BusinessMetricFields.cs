/*
 * Names the fields of a business metric record, from customer, session and time range through
 * client, device, file, page and event details to a final status.
 */
namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Enumeration of field names in a business metric.
    /// </summary>
    public enum BusinessMetricFields
    {
        CUSTOMER_ID,

        SESSION_ID,

        START_DATETIME_UTC,

        END_DATETIME_UTC,

        CLIENT_ID,

        CLIENT_VERSION,

        CLIENT_TAG,

        DEVICE_PLATFORM,

        DEVICE_VERSION,

        DEVICE_MODEL,

        DEVICE_SERIAL_NUMBER,

        EVENT_NAME,

        FILE_EXTENSION,

        FILE_SIZE_BYTES,

        PAGE_NAME,

        FILE_DURATION,

        EVENT_TAG,

        EVENT_COUNT,

        STATUS
    }
}
