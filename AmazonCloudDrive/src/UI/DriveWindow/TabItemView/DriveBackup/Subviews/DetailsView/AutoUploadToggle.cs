/*
 * Builds a fixed Auto Layout row. The toggle is pinned to the right edge and centered vertically
 * at its own size, while the title and subtitle take the width to its left, stacked from the top.
 * IsOn, ToggleEnabled and OnToggleClick all pass straight through to the toggle, and enabling or
 * disabling it also dims or restores the labels so they match. Disposing releases the three
 * subviews the constructor created.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;
using AppKit;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    /// <summary>
    /// The "auto upload" switch of a scheduled backup's details: a title, a subtitle and a toggle.
    /// A user click is published on <see cref="OnToggleClick"/> with the new state.
    /// </summary>
    public class AutoUploadToggle : NSView
    {
        private readonly NSTextField _title;
        private readonly NSTextField _subtitle;
        private readonly Toggle _toggle;

        public AutoUploadToggle()
        {
            // Lets the constraints the parent adds set this view's frame, instead of its
            // autoresizing mask.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "AutoUploadToggle";
            ToolTip = Strings.clouddrive_desktop_auto_upload_toggle_tooltip_text;

            _title = UIExtensions.NewInstruction(Strings.clouddrive_desktop_auto_upload_toggle_text, "AutoUploadToggle_Title");
            // Right-aligned so the text sits next to the toggle rather than at the left edge.
            _title.Alignment = NSTextAlignment.Right;
            _subtitle = UIExtensions.NewDescription(Strings.clouddrive_desktop_auto_upload_toggle_subtitle_text, "AutoUploadToggle_Subtitle", 11, NSLineBreakMode.TruncatingTail);
            _subtitle.Alignment = NSTextAlignment.Right;
            _toggle = new Toggle { Identifier = "AutoUploadToggle_Toggle" };

            AddSubview(_title);
            AddSubview(_subtitle);
            AddSubview(_toggle);
            AddConstraints(new[]
            {
                _toggle.SameRightAs(this),
                _toggle.CenteredVertically(this),
                _toggle.WithWidth(_toggle.Size.Width),
                _toggle.WithHeight(_toggle.Size.Height),
                _title.ToTheLeftOf(_toggle).Plus(-8),
                _title.SameLeftAs(this),
                _title.SameTopAs(this).Plus(8),
                _subtitle.ToTheLeftOf(_toggle).Plus(-8),
                _subtitle.SameLeftAs(this),
                _subtitle.Below(_title)
            });
        }

        public IObservable<bool> OnToggleClick => _toggle.OnToggleClick;

        public bool IsOn
        {
            get => _toggle.IsOn;
            set => _toggle.IsOn = value;
        }

        public bool ToggleEnabled => _toggle.Enabled;

        /// <summary>The toggle is only offered at the root of the backup; elsewhere it is dimmed.</summary>
        public void SetAutoUploadToggleEnabled(bool enabled)
        {
            _toggle.Enabled = enabled;
            // Disabled labels drop to 40% opacity; enabling restores them to full.
            _title.AlphaValue = _subtitle.AlphaValue = enabled ? 1f : 0.4f;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the managed disposal path releases the subviews; a finalizer call skips to
                // the base.
                _toggle.Dispose();
                _title.Dispose();
                _subtitle.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
