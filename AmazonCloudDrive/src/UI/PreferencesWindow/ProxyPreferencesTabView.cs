/*
 * Builds the preferences window's proxy tab in code. It holds three radio options, each with a
 * wrapped description, plus a row for the server address and port. Initialize first creates and
 * adds every view, then pins the views with Auto Layout, so both constructors produce the same
 * layout. Callers read and set the selected option through three bool properties, subscribe to the
 * buttons through the observables, and reach the two input fields directly. On screen the order
 * runs: no proxy, then manual with its server row, then auto-detect.
 */
using System;
using System.Reactive;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
	public class ProxyPreferencesTabView : NSTabViewItem
	{
		NSButton _noProxyRadioButton;
		NSButton _autoDetectRadioButton;
		NSButton _manualRadioButton;
		NSTextField _noProxyDescription;
		NSTextField _autoDetectDescription;
		NSTextField _manualDescription;
		NSTextField _proxyServerLabel;
		NSTextField _proxyServerAddressInputField;
		/// <summary>
		/// Despite its name, this field shows the port label text that sits between the address and
		/// port inputs.
		/// </summary>
		NSTextField _proxyServerAddressSeperator;
		NSTextField _proxyServerPortInputField;

		/// <summary>
		/// Each radio button is exposed as an IObservable&lt;Unit&gt; through the AsObservable
		/// helper, so subscribers never hold the button itself.
		/// </summary>
		public IObservable <Unit> NoProxyRadioButton => _noProxyRadioButton.AsObservable();
		public IObservable <Unit> AutoDetectRadioButton => _autoDetectRadioButton.AsObservable();
		public IObservable<Unit> ManualRadioButton => _manualRadioButton.AsObservable();
		/// <summary>
		/// Each flag reads true only when its button's state is On, so a Mixed state reads false.
		/// Setting one flag changes only its own button and leaves the other two as they were.
		/// </summary>
		public bool AutoDetectProxyCheck {
			get => _autoDetectRadioButton.State == NSCellStateValue.On;
			set => _autoDetectRadioButton.State = value ? NSCellStateValue.On : NSCellStateValue.Off;
		}
		public bool NoProxyCheck
		{
			get => _noProxyRadioButton.State == NSCellStateValue.On;
			set => _noProxyRadioButton.State = value ? NSCellStateValue.On : NSCellStateValue.Off;
		}
		public bool ManualProxyCheck
		{
			get => _manualRadioButton.State == NSCellStateValue.On;
			set => _manualRadioButton.State = value ? NSCellStateValue.On : NSCellStateValue.Off;
		}
		public NSTextField ProxyServerAddressInputField => _proxyServerAddressInputField;
		public NSTextField ProxyServerPortInputField => _proxyServerPortInputField;

		/// <summary>
		/// Used when the native side creates the object from an existing handle. Like the
		/// parameterless constructor, it still builds every subview.
		/// </summary>
		public ProxyPreferencesTabView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		public ProxyPreferencesTabView()
		{
			Initialize();
		}

		void Initialize()
		{
			// The views must be in View before CreateConstraints runs. The constraints relate the
			// subviews to View and to each other, so they need a shared ancestor in the hierarchy.
			CreateAndAddViews();
			CreateConstraints();
		}

		[Export("setProxyType:")]
		public void SetProxyType([NotNull]NSObject sender)
		{

		}

		void CreateAndAddViews()
		{
			// The three radio blocks follow one recipe: an attributed title, manual layout, the
			// shared setProxyType action and the Radio type. Each is followed by a read-only,
			// borderless, transparent description.
			_noProxyRadioButton = new NSButton();
			var title = new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_proxy_noproxy);
			// The attributes cover the whole title, from 0 to Length. Titles use a
			// 13 pt system font, and descriptions use 12 pt.
			title.AddAttributes(new NSStringAttributes { Font = NSFont.SystemFontOfSize(13), ForegroundColor = UIExtensions.PrimaryTextColor }, new NSRange(0, title.Length));
			_noProxyRadioButton.AttributedTitle = title;
			// Set to false so AppKit does not turn the default autoresizing mask into constraints
			// that would fight the ones added in CreateConstraints.
			_noProxyRadioButton.TranslatesAutoresizingMaskIntoConstraints = false;
			_noProxyRadioButton.Action = new ObjCRuntime.Selector("setProxyType");
			// All three buttons share a superview and an action. AppKit uses that to treat radio
			// buttons as one group, so clicking one turns the others off.
			_noProxyRadioButton.SetButtonType(NSButtonType.Radio);
			_noProxyDescription = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_preferences_proxy_noproxy_description,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(12),
				TextColor = UIExtensions.FadedTextColor,
				Alignment = NSTextAlignment.Left
			};
			// Word wrapping, with single-line mode off, lets a long description break across
			// lines. Its width is bounded by its leading and trailing constraints.
			_noProxyDescription.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;
			_noProxyDescription.Cell.UsesSingleLineMode = false;

			_autoDetectRadioButton = new NSButton();
			var title1 = new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_proxy_autodetect);
			title1.AddAttributes(new NSStringAttributes { Font = NSFont.SystemFontOfSize(13), ForegroundColor = UIExtensions.PrimaryTextColor }, new NSRange(0, title1.Length));
			_autoDetectRadioButton.AttributedTitle = title1;
			_autoDetectRadioButton.TranslatesAutoresizingMaskIntoConstraints = false;
			_autoDetectRadioButton.Action = new ObjCRuntime.Selector("setProxyType");
			_autoDetectRadioButton.SetButtonType(NSButtonType.Radio);
			_autoDetectDescription = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_preferences_proxy_autodetect_description,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(12),
				TextColor = UIExtensions.FadedTextColor,
				Alignment = NSTextAlignment.Left
			};
			_autoDetectDescription.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;
			_autoDetectDescription.Cell.UsesSingleLineMode = false;

			_manualRadioButton = new NSButton();
			var title2 = new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_proxy_manual);
			title2.AddAttributes(new NSStringAttributes { Font = NSFont.SystemFontOfSize(13), ForegroundColor = UIExtensions.PrimaryTextColor }, new NSRange(0, title2.Length));
			_manualRadioButton.AttributedTitle = title2;
			_manualRadioButton.TranslatesAutoresizingMaskIntoConstraints = false;
			_manualRadioButton.Action = new ObjCRuntime.Selector("setProxyType");
			_manualRadioButton.SetButtonType(NSButtonType.Radio);
			_manualDescription = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_preferences_proxy_manual_description,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(12),
				TextColor = UIExtensions.FadedTextColor,
				Alignment = NSTextAlignment.Left
			};
			_manualDescription.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;
			_manualDescription.Cell.UsesSingleLineMode = false;
			// This label opens the server row. It sets the row's top, and its leading edge lines
			// up with the descriptions.
			_proxyServerLabel = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_preferences_proxy_serverlabel,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(13),
				TextColor = UIExtensions.NormalNonTitleTextColor,
				Alignment = NSTextAlignment.Left
			};

			// The address and port inputs share one style: white fill, no bezel and right-aligned
			// text. Their widths come from constraints, 240 and 60 points.
			_proxyServerAddressInputField = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Editable = false,
				Selectable = false,
				DrawsBackground = true,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(13),
				TextColor = UIExtensions.NonSelectableTextColor,
				BackgroundColor = NSColor.White,
				Alignment = NSTextAlignment.Right
			};
			_proxyServerAddressSeperator = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_preferences_proxy_portlabel,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(13),
				TextColor = UIExtensions.NormalNonTitleTextColor,
				Alignment = NSTextAlignment.Left
			};
			_proxyServerPortInputField = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Editable = false,
				Selectable = false,
				DrawsBackground = true,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(13),
				TextColor = UIExtensions.NonSelectableTextColor,
				BackgroundColor = NSColor.White,
				Alignment = NSTextAlignment.Right
			};
			// Label is the tab item's own title, shown in the tab view's tab strip.
			Label = Strings.clouddrive_desktop_preferences_proxy_title;
			// All ten views go into the tab item's View. This order sets only stacking;
			// CreateConstraints decides where each view appears.
			View.AddSubview(_noProxyRadioButton);
			View.AddSubview(_autoDetectRadioButton);
			View.AddSubview(_manualRadioButton);
			View.AddSubview(_noProxyDescription);
			View.AddSubview(_autoDetectDescription);
			View.AddSubview(_manualDescription);
			View.AddSubview(_proxyServerLabel);
			View.AddSubview(_proxyServerAddressInputField);
			View.AddSubview(_proxyServerAddressSeperator);
			View.AddSubview(_proxyServerPortInputField);
		}

		void CreateConstraints()
		{
			// Top to bottom: the no-proxy button sits 50 below the top, its description 6 below
			// it, the manual button 30 lower, its description 6 below, the server row 10 lower,
			// the auto-detect button 30 below the row, and its description 6 below. Buttons sit 50
			// from the left; descriptions and the server label are indented 24 more, at 74, and
			// descriptions stop 50 from the right. Across the row: label, 10, address field 240
			// wide, 10, port label, 10, port field 60 wide, all top-aligned. Constraints with a
			// null second item fix a constant width. Heights come from intrinsic sizes.
			View.AddConstraints(
				NSLayoutConstraint.Create(_noProxyRadioButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 50),
				NSLayoutConstraint.Create(_noProxyRadioButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 50),
				NSLayoutConstraint.Create(_noProxyDescription, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _noProxyRadioButton, NSLayoutAttribute.Leading, 1, 24),
				NSLayoutConstraint.Create(_noProxyDescription, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _noProxyRadioButton, NSLayoutAttribute.Bottom, 1, 6),
				NSLayoutConstraint.Create(_noProxyDescription, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, -50),
				NSLayoutConstraint.Create(_manualRadioButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _noProxyRadioButton, NSLayoutAttribute.Leading, 1, 0),
				NSLayoutConstraint.Create(_manualRadioButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _noProxyDescription, NSLayoutAttribute.Bottom, 1, 30),
				NSLayoutConstraint.Create(_manualDescription, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _noProxyDescription, NSLayoutAttribute.Leading, 1, 0),
				NSLayoutConstraint.Create(_manualDescription, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _manualRadioButton, NSLayoutAttribute.Bottom, 1, 6),
				NSLayoutConstraint.Create(_manualDescription, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, -50),
				NSLayoutConstraint.Create(_proxyServerLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _manualDescription, NSLayoutAttribute.Bottom, 1, 10),
				NSLayoutConstraint.Create(_proxyServerLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _noProxyDescription, NSLayoutAttribute.Leading, 1, 0),
				NSLayoutConstraint.Create(_proxyServerAddressInputField, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _proxyServerLabel, NSLayoutAttribute.Trailing, 1, 10),
				NSLayoutConstraint.Create(_proxyServerAddressInputField, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _proxyServerLabel, NSLayoutAttribute.Top, 1, 0),
				NSLayoutConstraint.Create(_proxyServerAddressInputField, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, 0, 1, 240),
				NSLayoutConstraint.Create(_proxyServerAddressSeperator, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _proxyServerAddressInputField, NSLayoutAttribute.Trailing, 1, 10),
				NSLayoutConstraint.Create(_proxyServerAddressSeperator, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _proxyServerAddressInputField, NSLayoutAttribute.Top, 1, 0),
				NSLayoutConstraint.Create(_proxyServerPortInputField, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _proxyServerAddressSeperator, NSLayoutAttribute.Trailing, 1, 10),
				NSLayoutConstraint.Create(_proxyServerPortInputField, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _proxyServerAddressSeperator, NSLayoutAttribute.Top, 1, 0),
				NSLayoutConstraint.Create(_proxyServerPortInputField, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, 0, 1, 60),
				NSLayoutConstraint.Create(_autoDetectRadioButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _noProxyRadioButton, NSLayoutAttribute.Leading, 1, 0),
				NSLayoutConstraint.Create(_autoDetectRadioButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _proxyServerLabel, NSLayoutAttribute.Bottom, 1, 30),
				NSLayoutConstraint.Create(_autoDetectDescription, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _noProxyDescription, NSLayoutAttribute.Leading, 1, 0),
				NSLayoutConstraint.Create(_autoDetectDescription, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, -50),
				NSLayoutConstraint.Create(_autoDetectDescription, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _autoDetectRadioButton, NSLayoutAttribute.Bottom, 1, 6)
			);
		}

		/// <summary>
		/// The new keyword hides NSObject.Dispose, so this runs only when called through a
		/// ProxyPreferencesTabView reference. A call through an NSObject or IDisposable reference
		/// goes straight to the base method.
		/// </summary>
		public new void Dispose()
		{
			_noProxyRadioButton.Dispose();
			_autoDetectRadioButton.Dispose();
			_manualRadioButton.Dispose();
			_proxyServerLabel.Dispose();
			_proxyServerAddressInputField.Dispose();
			_proxyServerAddressSeperator.Dispose();
			_proxyServerPortInputField.Dispose();
			// The base Dispose runs last, after the child controls, so the tab item's own native
			// object is released after them.
			base.Dispose();
		}
	}
}
