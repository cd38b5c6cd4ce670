/*
 * A checkbox button cell, registered with the Objective-C runtime under its class name, whose
 * click cycle only toggles between off and on.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    [Register("SelectiveSyncCheckBoxCell")]
    public class SelectiveSyncCheckBoxCell : NSButtonCell
    {
        public SelectiveSyncCheckBoxCell(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        // ReSharper disable once UnusedMember.Global
        public SelectiveSyncCheckBoxCell(NSCoder coder) : base(coder)
        {
            _ = coder ?? throw new ArgumentNullException(nameof(coder), @"[NullGuard] coder is null.");

            Initialize();
        }

        private void Initialize()
        {            
        }

        public override nint NextState
        {
            get
            {
                // Off advances to On, and both On and Mixed advance to Off, so a click never
                // produces the mixed state and clears it when it was set.
                if (State == NSCellStateValue.Off)
                {
                    return (int)NSCellStateValue.On;
                }

                return (int)NSCellStateValue.Off;
            }
        }
    }
}
