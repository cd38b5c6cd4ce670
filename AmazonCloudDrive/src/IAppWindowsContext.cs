/*
 * Checks for, creates and removes registry keys identified by a key string.
 */
namespace Amazon.CloudDrive
{
    public interface IAppWindowsContext
    {
        bool CheckRegistryKeyExist(string key);
        /// <summary>
        /// The optional parameters default to no icon, no forced creation and a multiSelectModal of
        /// "Single".
        /// </summary>
        bool CreateRegistryKeys(string key, string optionText, string command, string iconPath = null, bool forceCreate = false, string multiSelectModal = "Single");
        bool RemoveRegistryKey(string key);
    }
}
