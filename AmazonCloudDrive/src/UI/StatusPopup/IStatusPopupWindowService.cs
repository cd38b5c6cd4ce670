namespace Amazon.CloudDrive.UI.StatusPopup
{
    /// <summary>
    /// The status popup of the menu-bar item.
    /// </summary>
    public interface IStatusPopupWindowService : IWindowService
    {
        /// <summary>
        /// Shows the popup anchored to the given view (the menu-bar button).
        /// </summary>
        void ShowRelativeTo<T>(T view);
    }
}
