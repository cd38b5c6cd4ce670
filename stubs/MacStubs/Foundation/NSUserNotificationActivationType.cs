// Stands in for Xamarin.Mac Foundation.NSUserNotificationActivationType, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public enum NSUserNotificationActivationType : long
    {
        None = 0,
        ContentsClicked = 1,
        ActionButtonClicked = 2,
        Replied = 3,
        AdditionalActionClicked = 4,
    }
}
