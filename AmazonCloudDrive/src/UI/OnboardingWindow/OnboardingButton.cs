/*
 * Button subclass exposed to the Objective-C runtime under a registered name so storyboards can
 * create it. Both constructors only pass through to the base button, and the coder one rejects a
 * null coder.
 */
using Amazon.CloudDrive.UI.Controls;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using System;

namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    [Register("OnboardingButton")]
    public class OnboardingButton : DriveButton
    {
        public OnboardingButton(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public OnboardingButton([NotNull] NSCoder coder) : base(coder)
        {
            // Guard Clause
            if (coder == null)
            {
                throw new ArgumentNullException(nameof(coder), "[NullGuard] coder is null.");
            }
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
