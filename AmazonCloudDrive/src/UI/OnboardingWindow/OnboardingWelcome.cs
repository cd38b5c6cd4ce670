/*
 * Plain NSView subclass registered for storyboard use. Both native construction paths, from a
 * handle or from a coder, call the shared Initialize method, so any setup placed there runs
 * whichever way the view is created.
 */
using AppKit;
using Foundation;
using JetBrains.Annotations;
using System;

namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    [Register("OnboardingWelcome")]
    public class OnboardingWelcome : NSView
    {
        public OnboardingWelcome(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public OnboardingWelcome([NotNull] NSCoder coder) : base(coder)
        {
            // Guard Clause
            if (coder == null)
            {
                throw new ArgumentNullException(nameof(coder), "[NullGuard] coder is null.");
            }
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
