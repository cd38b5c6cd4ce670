/*
 * Draws a count badge into a new image: a filled outline shape, a red circle, and the count in
 * white inside the circle. The shape is white in dark mode and dark gray otherwise. DrawNotiIcon
 * paints into whatever graphics context is current, so it must run between LockFocus and
 * UnlockFocus. The coordinates are fixed and are not scaled to the requested size.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI
{
	public class BadgedIcon
	{
		public static NSImage DrawBadge(int count, CGSize size)
		{
			NSImage iconImage = new NSImage(size);

			// Flipped focus puts the origin at the top left, so larger y values move downward.
			iconImage.LockFocusFlipped(true);
			// The int count widens to nfloat, and rounding in DrawNotiIcon leaves whole numbers
			// unchanged, so 3 draws as "3".
			DrawNotiIcon(true, count);
			iconImage.UnlockFocus();
			
			return iconImage;
		}

		static void DrawNotiIcon(bool showRedNotification, nfloat numNotifications)
		{
			CGContext context = NSGraphicsContext.CurrentContext.CGContext;

			NSColor redColor;

			NSColor cloudColor = UIExtensions.IsDarkMode() ? NSColor.White : NSColor.FromRgba(0.2f, 0.2f, 0.2f, 1);

			if (showRedNotification)
				redColor = NSColor.FromRgba(0.882f, 0.024f, 0, 1);
			else
				redColor = NSColor.FromRgba(0, 0.6f, 0.976f, 1);

			// Calculate text to draw
			string numNotiStr;
			numNotiStr = NMath.Round(numNotifications).ToString();

			// Draw cloud
			NSBezierPath cloudPath = new NSBezierPath();
			cloudPath.MoveTo(new CGPoint(17.98f, 10.32f));
			cloudPath.CurveTo(new CGPoint(18.33f, 8.9f), new CGPoint(18.2f, 9.89f), new CGPoint(18.33f, 9.41f));
			cloudPath.CurveTo(new CGPoint(15.83f, 4.95f), new CGPoint(18.32f, 5.75f), new CGPoint(15.87f, 4.95f));
			cloudPath.CurveTo(new CGPoint(12.74f, 5.08f), new CGPoint(14.2f, 4.22f), new CGPoint(12.74f, 5.08f));
			cloudPath.CurveTo(new CGPoint(10f, 2.69f), new CGPoint(12.74f, 5.08f), new CGPoint(12.26f, 2.61f));
			cloudPath.CurveTo(new CGPoint(7.24f, 5.84f), new CGPoint(7.01f, 2.88f), new CGPoint(7.24f, 5.84f));
			cloudPath.CurveTo(new CGPoint(5.27f, 6.37f), new CGPoint(7.24f, 5.84f), new CGPoint(6.11f, 5.58f));
			cloudPath.CurveTo(new CGPoint(4.46f, 8.46f), new CGPoint(4.27f, 7.28f), new CGPoint(4.46f, 8.46f));
			cloudPath.CurveTo(new CGPoint(1.67f,10.45f), new CGPoint(3.71f, 8.13f), new CGPoint(1.67f, 8.46f));
			cloudPath.CurveTo(new CGPoint(3.61f, 12.56f), new CGPoint(1.67f, 12.27f), new CGPoint(3.61f, 12.56f));

			cloudPath.LineTo(new CGPoint(7.84f, 12.56f));
			cloudPath.CurveTo(new CGPoint(7.78f, 13.42f), new CGPoint(7.8f, 12.84f), new CGPoint(7.78f, 13.13f));
			cloudPath.CurveTo(new CGPoint(7.8f, 13.97f), new CGPoint(7.78f, 13.61f), new CGPoint(7.79f, 13.79f));

			cloudPath.LineTo(new CGPoint(3.61f, 13.97f));
			cloudPath.CurveTo(new CGPoint(0, 10.45f), new CGPoint(2, 13.97f), new CGPoint(0, 13.17f));
			cloudPath.CurveTo(new CGPoint(3.34f, 6.93f), new CGPoint(0, 7.49f), new CGPoint(2.52f, 6.93f));
			cloudPath.CurveTo(new CGPoint(4.01f, 5.34f), new CGPoint(3.34f, 6.93f), new CGPoint(3.34f, 6.03f));
			cloudPath.CurveTo(new CGPoint(5.66f, 4.67f), new CGPoint(4.83f, 4.53f), new CGPoint(5.66f, 4.67f));
			cloudPath.CurveTo(new CGPoint(10f, 1), new CGPoint(5.66f, 4.67f), new CGPoint(6.37f, 1));
			cloudPath.CurveTo(new CGPoint(13.89f, 3.4f), new CGPoint(12.62f, 1), new CGPoint(13.89f, 3.4f));
			cloudPath.CurveTo(new CGPoint(16.67f, 3.54f), new CGPoint(13.89f, 3.4f), new CGPoint(15.33f, 3.04f));
			cloudPath.CurveTo(new CGPoint(20, 8.9f), new CGPoint(17.38f, 3.82f), new CGPoint(19.99f, 5.08f));
			cloudPath.CurveTo(new CGPoint(18.77f, 12.23f), new CGPoint(20, 10.34f), new CGPoint(19.48f, 11.44f));
			cloudPath.CurveTo(new CGPoint(17.98f, 10.32f), new CGPoint(18.62f, 11.54f), new CGPoint(18.35f, 10.89f));
			cloudPath.ClosePath();
			cloudColor.SetFill();

			cloudPath.Fill();

			// The circle spans 8.5 to 18.5 on both axes. It is filled after the shape, so it
			// covers the shape where they overlap.
			NSBezierPath notiPath = NSBezierPath.FromOvalInRect(new CGRect(8.5f, 8.5f, 10f, 10f));
			redColor.SetFill();

			notiPath.Fill();

			CGRect notiRect = new CGRect(9.5f, 9f, 8f, 8f);
			NSColor.White.SetFill();

			// Inset by 1 on each side horizontally only, giving a text box 6 points wide starting
			// at x 10.5 and still 8 high.
			CGRect textRect = CGRect.Inflate(notiRect, -1, 0);

			NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
			paragraphStyle.Alignment = NSTextAlignment.Center;

			NSStringAttributes attrs = new NSStringAttributes
			{
				Font = NSFont.SystemFontOfSize(8),
				ForegroundColor = NSColor.White,
				ParagraphStyle = paragraphStyle
			};

			// Measuring the string at the box width gives the height used for vertical centering.
			nfloat textHeight = new NSString(numNotiStr).GetBoundingRect(new CGSize(textRect.Width, nfloat.MaxValue), NSStringDrawingOptions.UsesLineFragmentOrigin, attrs, null).Height;

			context.SaveState();;
			// Clipping hides digits that overflow the 6-point box. Restoring the saved state keeps
			// the clip from affecting later drawing.
			context.ClipToRect(textRect);

			// The top is minY plus half the spare height. With a text height of 10, 9 + (8 − 10) /
			// 2 = 8, so taller text extends equally above and below.
			new NSString(numNotiStr).DrawString(new CGRect(textRect.GetMinX(), textRect.GetMinY() + ((textRect.Height - textHeight) / 2), textRect.Width, textHeight), attrs.Dictionary);

			context.RestoreState();
		}
	}
}
