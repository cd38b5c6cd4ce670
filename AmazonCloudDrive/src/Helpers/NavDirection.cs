/*
 * Names the two navigation directions, forward and backward, as enum values.
 */
namespace Amazon.CloudDrive.Helpers
{
    public enum NavDirection
    {
        Forward,
        Backward,
    }
}
