namespace Amazon.CloudDrive.UI.UpsellWindow
{
    /// <summary>
    /// The upsell modal, shown for a given upsell type.
    /// </summary>
    public interface IUpsellWindowService : IAsyncWindowService<UpsellType>
    {
    }
}
