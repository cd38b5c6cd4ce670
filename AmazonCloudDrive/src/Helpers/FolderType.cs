/*
 * Lists known user folder kinds, with Other covering any folder outside them.
 */
namespace Amazon.CloudDrive.Helpers
{
    public enum FolderType
    {
        Pictures,
        Videos,
        Documents,
        Music,
        Desktop,
        Other
    }
}
