/*
 * Lists what started a navigation step; None is the first member and so the default value.
 */
namespace Amazon.CloudDrive.Helpers
{
    public enum NavOrigin
    {
        None,
        AutoCycle,
        Cycle,
        KeyboardCycle,
    }
}
