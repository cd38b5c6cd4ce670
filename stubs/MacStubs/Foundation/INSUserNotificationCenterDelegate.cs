// Stands in for Xamarin.Mac Foundation.INSUserNotificationCenterDelegate, Foundation (macOS base framework).
using System;
using ObjCRuntime;

namespace Foundation
{
    public interface INSUserNotificationCenterDelegate : INativeObject
    {
    }
}
