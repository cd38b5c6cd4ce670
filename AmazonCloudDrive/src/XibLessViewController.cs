/*
 * Generic controller for code-built views. Only the parameterless constructor creates a T through
 * new() and sets it as View before Initialize; the handle and coder constructors create no view.
 * The registered non-generic class has no members.
 */
using System;
using AppKit;
using Foundation;
using NullGuard;

namespace Amazon.CloudDrive
{
    public class XibLessViewController<T> : NSViewController where T : NSView, new()
    {
        public XibLessViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("InitWithCoder:")]
        public XibLessViewController(NSCoder coder) : base(coder)
        {
            if (coder == null) throw new ArgumentNullException(nameof(coder));
            Initialize();
        }

        public XibLessViewController()
        {
            View = new T();

            Initialize();
        }

        protected virtual void Initialize() { }
    }

    [Register("XibLessViewController")]
    public class XibLessViewController
    {
    }
}
