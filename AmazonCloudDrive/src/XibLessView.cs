/*
 * NSView base for views built in code. Each constructor, including the native-handle and coder
 * ones, calls the virtual Initialize. It runs before a subclass constructor body, so fields set
 * there are not yet assigned.
 */
using System;
using CoreGraphics;
using Foundation;
using NullGuard;

namespace Amazon.CloudDrive
{
    [Register("XibLessView")]
    public class XibLessView : AppKit.NSView
    {
        public XibLessView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public XibLessView(NSCoder coder) : base(coder)
        {
            if (coder == null) throw new ArgumentNullException(nameof(coder));
            Initialize();
        }

        public XibLessView(CGRect frame) : base(frame)
        {
            Initialize();
        }

        public XibLessView() : base(CGRect.Empty)
        {
            Initialize();
        }

        protected virtual void Initialize() { }
    }
}
