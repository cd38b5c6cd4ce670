using System;

namespace Amazon.CloudDrive.UI.Intents
{
    /// <summary>
    /// What the user asked of a settings window when it closed: apply the changes, close it, or both.
    /// </summary>
    [Flags]
    public enum CloseAction
    {
        Close = 1,
        Apply = 2,
        ApplyAndClose = Apply | Close
    }
}
