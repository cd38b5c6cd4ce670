namespace Amazon.CloudDrive.UI.UpsellWindow
{
    /// <summary>
    /// Why the upsell modal is shown: the account is nearly full, or an upload failed for want
    /// of storage. Sent with the window-opened metric.
    /// </summary>
    public enum UpsellType
    {
        NearQuota,
        OverQuotaUpload
    }
}
