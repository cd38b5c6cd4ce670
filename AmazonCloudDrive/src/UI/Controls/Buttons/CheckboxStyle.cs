/*
 * Checkbox shapes; Square, at value 0, is the default.
 */
namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    public enum CheckboxStyle
    {
        Square,
        Circle
    }
}
