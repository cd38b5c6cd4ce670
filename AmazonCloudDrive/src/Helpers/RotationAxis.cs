/*
 * Names the three rotation axes: yaw, pitch and roll, in that order.
 */
namespace Amazon.CloudDrive.Helpers
{
    public enum RotationAxis
    {
        Yaw,
        Pitch,
        Roll
    }
}
