/*
 * Vertical stack of four centered, non-editable labels overlaid on a "this day" memory. The labels
 * show the day number, the abbreviated month, a fixed caption, and the year or year range of the
 * memories. All text is computed once from the ThisDayInfo given to the constructor, and nothing
 * here updates it afterwards.
 */
using System;
using System.Globalization;
using AppKit;
using NullGuard;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Photos.Model;
using Foundation;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    [NullGuard(ValidationFlags.AllPublic)]
    public class ThisDayOverlayTextView : NSStackView
    {
        private readonly ThisDayInfo _thisDayInfo;

        private NSTextField _dayView;
        private NSTextField _monthView;
        private NSTextField _memoriesFromView;
        private NSTextField _startAndEndYearView;

        public ThisDayOverlayTextView(ThisDayInfo thisDayInfo)
        {
            _thisDayInfo = thisDayInfo ?? throw new ArgumentNullException(nameof(thisDayInfo));

            AddViewsAndConstraints();
        }

        private void AddViewsAndConstraints()
        {
            // Constraints position this stack within its parent, and its children are spaced 6
            // points apart from top to bottom.
            this.TranslatesAutoresizingMaskIntoConstraints = false;
            Orientation = NSUserInterfaceLayoutOrientation.Vertical;
            Spacing = 6;

            // The day is drawn large in a bold serif font with the accent color, while the other
            // three labels use white system fonts. Each identifier is the field's own name, for
            // example "_dayView".
            _dayView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = Theme.Colors.Accent5.GetNSColor(),
                Font = NSFont.FromFontName("Times-Bold", 32F),
                Identifier = nameof(_dayView),
                StringValue = $"{_thisDayInfo.Day}"
            };

            // The month text is the current culture's abbreviated month name in upper case, so
            // month 3 in an English culture gives "MAR". GetAbbreviatedMonthName throws
            // ArgumentOutOfRangeException for a month outside 1 to 13.
            _monthView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = NSColor.White,
                Font = NSFont.SystemFontOfSize(14),
                Identifier = nameof(_monthView),
                StringValue = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(_thisDayInfo.Month).ToUpper() ?? ""
            };

            _memoriesFromView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = NSColor.White,
                Font = NSFont.SystemFontOfSize(16),
                Identifier = nameof(_memoriesFromView),
                StringValue = Strings.clouddrive_desktop_statuspopup_notification_thisdaymemoriesfrom
            };

            // When the start and end years are equal, only that one year is shown. Otherwise both
            // years go into the localized range format, the start year as argument 0 and the end
            // year as argument 1.
            var yearsString = (_thisDayInfo.StartYear == _thisDayInfo.EndYear)
                ? $"{_thisDayInfo.EndYear}"
                : string.Format(Strings.clouddrive_desktop_statuspopup_notification_thisdayyearformat, _thisDayInfo.StartYear, _thisDayInfo.EndYear);

            _startAndEndYearView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = NSColor.White,
                Font = NSFont.SystemFontOfSize(16),
                Identifier = nameof(_startAndEndYearView),
                StringValue = yearsString
            };

            // In a vertical stack, leading gravity keeps the labels in top-to-bottom order: day,
            // month, caption, years.
            SetViews(new NSView[] { _dayView, _monthView, _memoriesFromView, _startAndEndYearView }, NSStackViewGravity.Leading);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Labels are disposed only on the explicit dispose path. The fields are cleared
                // either way, so a second Dispose leaves them alone.
                _dayView?.Dispose();
                _monthView?.Dispose();
                _memoriesFromView?.Dispose();
                _startAndEndYearView?.Dispose();
            }

            _dayView = null;
            _monthView = null;
            _memoriesFromView = null;
            _startAndEndYearView = null;

            base.Dispose(disposing);
        }
    }
}
