/*
 * Builds the Bandwidth tab of a preferences window, with two sections for uploads and downloads
 * that are laid out the same way. Each section has a title, a captioned slider with numeric labels
 * below it, and a two-row radio matrix followed by a rate field and a unit label. Both
 * constructors run Initialize, which creates every control and adds it to View before any
 * constraint that refers to it is added. Other code reaches the controls through the public
 * properties and calls SetSliderAndLabels to give a slider its range, tick marks and number
 * labels. The custom Dispose releases the sliders, matrices and rate fields.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
	/// <summary>
	/// Tab item whose View hosts every control built here; nothing is loaded from a nib, and every
	/// position comes from code-built constraints.
	/// </summary>
	public class BandwidthPreferencesTabView : NSTabViewItem
	{
		NSTextField _uploadTitleLabel;
		NSTextField _uploadSliderTitleLabel;
		NSTextField _uploadRateLabel;
		/// <summary>
		/// Radio matrix of 2 rows and 1 column: row 0 is the "don't limit" choice and row 1 is the
		/// "limit to" choice. The properties below read these cells by index, so the row order must
		/// stay as built.
		/// </summary>
		NSMatrix _uploadToggleButtonMatrix;
		/// <summary>
		/// Created non-editable and non-selectable, so it only displays text. This class never sets
		/// its StringValue; other code does that through UploadRateInputField.
		/// </summary>
		NSTextField _uploadRateInputField;
		NSSlider _uploadSlider;
		NSTextField _uploadRateKbsLabel;
		/// <summary>
		/// The download fields mirror the upload fields one for one and are styled and constrained
		/// the same way.
		/// </summary>
		private NSTextField _downloadTitleLabel;
		private NSTextField _downloadSliderTitleLabel;
		private NSTextField _downloadRateLabel;
		private NSMatrix _downloadToggleButtonMatrix;
		private NSTextField _downloadRateInputField;
		private NSSlider _downloadSlider;
		private NSTextField _downloadRateKbsLabel;

		/// <summary>
		/// Expose the controls whose values other code reads or sets. Slider range and labels are
		/// set only through SetSliderAndLabels.
		/// </summary>
		public NSTextField UploadRateInputField { get { return _uploadRateInputField; } }
		public NSTextField DownloadRateInputField { get { return _downloadRateInputField; } }
		public NSSlider UploadSlider { get { return _uploadSlider; } }
		public NSSlider DownloadSlider { get { return _downloadSlider; } }
		/// <summary>
		/// The NSMatrix indexer takes [row, column], so [0, 0] is the "don't limit" cell. Each read
		/// calls the helper again instead of caching an observable.
		/// </summary>
		public IObservable<Unit> UploadRateDontLimitRadioButton { get { return UiControlObservablesExtensions.AsObservable((NSButtonCell)_uploadToggleButtonMatrix [0, 0]); } }
		public IObservable<Unit> UploadRateLimitToRadioButton { get { return UiControlObservablesExtensions.AsObservable((NSButtonCell)_uploadToggleButtonMatrix [1, 0]); } }
		public IObservable<Unit> DownloadRateDontLimitRadioButton { get { return UiControlObservablesExtensions.AsObservable((NSButtonCell)_downloadToggleButtonMatrix [0, 0]); } }
		public IObservable<Unit> DownloadRateLimitToRadioButton { get { return UiControlObservablesExtensions.AsObservable((NSButtonCell)_downloadToggleButtonMatrix [1, 0]); } }

		/// <summary>
		/// Native-handle constructor: it converts the nint to NativeHandle for the base class and
		/// still builds the full layout, the same as the default constructor.
		/// </summary>
		public BandwidthPreferencesTabView(nint handle) : base((ObjCRuntime.NativeHandle)handle)
		{
			Initialize();
		}

		public BandwidthPreferencesTabView()
		{
			Initialize();
		}

		/// <summary>
		/// Views must be created and added first, because AppKit rejects a constraint whose items
		/// are not in the view tree of the view it is added to.
		/// </summary>
		private void Initialize()
		{
			CreateAndAddViews();
			CreateConstraints();
		}

		/// <summary>
		/// Every control turns off TranslatesAutoresizingMaskIntoConstraints, so only the
		/// constraints in CreateConstraints and SetSliderAndLabels place them.
		/// </summary>
		void CreateAndAddViews()
		{
			// Section titles are borderless, transparent, non-editable text fields used as static
			// labels, at 16 points against 13 points for body text.
			_uploadTitleLabel = new NSTextField { 
				TranslatesAutoresizingMaskIntoConstraints = false, 
				StringValue = Strings.clouddrive_desktop_preferences_bandwidth_uploads_title,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(16f),
				TextColor = UIExtensions.PrimaryTextColor,
				Alignment = NSTextAlignment.Left
			};

			_uploadSliderTitleLabel = new NSTextField { 
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_preferences_bandwidth_uploads_slider_title,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(13f),
				TextColor = UIExtensions.NormalNonTitleTextColor,
				Alignment = NSTextAlignment.Left
			};
			// Sizes the caption to its text, but CreateConstraints later fixes it at 180 wide and
			// 60 high.
			_uploadSliderTitleLabel.SizeToFit();

			// AllowsTickMarkValuesOnly snaps the knob to tick marks. This code sets the tick count
			// only in SetSliderAndLabels.
			_uploadSlider = new NSSlider { 
				TranslatesAutoresizingMaskIntoConstraints = false,
				TickMarkPosition = NSTickMarkPosition.Below,
				AllowsTickMarkValuesOnly = true
			};

			_uploadRateLabel = new NSTextField { 
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_preferences_upload_rate_title,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(13f),
				TextColor = UIExtensions.NormalNonTitleTextColor,
				Alignment = NSTextAlignment.Left
			};

			// Prototype cell set up as a radio button; the matrix constructor builds its 2 by 1
			// grid of cells from it.
			var cell = new NSButtonCell { 
				Title = ""
			};
			var ats = new NSMutableAttributedString("");
			ats.AddAttributes(new NSStringAttributes() { 
				Font = NSFont.SystemFontOfSize(13f), 
				ForegroundColor = UIExtensions.PrimaryTextColor
			}, new NSRange());
			cell.AttributedTitle = ats;
			cell.SetButtonType(NSButtonType.Radio);

			// Zero frame, because auto layout places the matrix. Radio mode keeps one cell
			// selected at a time, and AutoRecalculatesCellSize lets the cells resize to their
			// titles.
			_uploadToggleButtonMatrix = new NSMatrix(new CoreGraphics.CGRect(0, 0, 0, 0), NSMatrixMode.Radio, cell, 2, 1) {
				TranslatesAutoresizingMaskIntoConstraints = false,
				Font = NSFont.SystemFontOfSize(13f),
				AutoRecalculatesCellSize = true
			};
			// With one column, Cells index 0 is row 0 and index 1 is row 1, which are the same
			// cells the properties reach as [0, 0] and [1, 0].
			var cells = _uploadToggleButtonMatrix.Cells;
			cells [0].Title = Strings.clouddrive_desktop_preferences_bandwidth_dont_limit_title;
			cells [1].Title = Strings.clouddrive_desktop_preferences_bandwidth_limit_to_title;

			// Centered on a white background so it reads as a value box. It stays non-editable, so
			// the user cannot type into it.
			_uploadRateInputField = new NSTextField {
				TranslatesAutoresizingMaskIntoConstraints = false,
				Editable = false,
				Selectable = false,
				DrawsBackground = true,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(13f),
				TextColor = UIExtensions.NonSelectableTextColor,
				BackgroundColor = NSColor.White,
				Alignment = NSTextAlignment.Center
			};

			// Unit label placed right of the rate field; CreateConstraints aligns their bottom
			// edges.
			_uploadRateKbsLabel = new NSTextField { 
				TranslatesAutoresizingMaskIntoConstraints = false,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				StringValue = Strings.clouddrive_desktop_preferences_bandwidth_rate,
				Font = NSFont.SystemFontOfSize(13f),
				TextColor = UIExtensions.NormalNonTitleTextColor,
				Alignment = NSTextAlignment.Left
			};

			// The download section repeats the upload controls with download strings and the same
			// styling.
			_downloadTitleLabel = new NSTextField { 
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_preferences_bandwidth_downloads_title,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(16f),
				TextColor = UIExtensions.PrimaryTextColor,
				Alignment = NSTextAlignment.Left
			};

			_downloadSliderTitleLabel = new NSTextField { 
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_preferences_bandwidth_downloads_slider_title,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(13f),
				TextColor = UIExtensions.NormalNonTitleTextColor,
				Alignment = NSTextAlignment.Left
			};
			_downloadSliderTitleLabel.SizeToFit();

			_downloadSlider = new NSSlider { 
				TranslatesAutoresizingMaskIntoConstraints = false,
				TickMarkPosition = NSTickMarkPosition.Below,
				AllowsTickMarkValuesOnly = true
			};

			_downloadRateLabel = new NSTextField { 
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_preferences_download_rate_title,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(13f),
				TextColor = UIExtensions.NormalNonTitleTextColor,
				Alignment = NSTextAlignment.Left
			};

			// Reuses the cell variable for a new prototype. Unlike the upload prototype, this one
			// gets no attributed title.
			cell = new NSButtonCell { 
				Title = ""
			};
			cell.SetButtonType(NSButtonType.Radio);
			_downloadToggleButtonMatrix = new NSMatrix(new CoreGraphics.CGRect(0, 0, 0, 0), 
				NSMatrixMode.Radio, cell, 2, 1) {
				TranslatesAutoresizingMaskIntoConstraints = false,
				Font = NSFont.SystemFontOfSize(13f),
				AutoRecalculatesCellSize = true
			};
			cells = _downloadToggleButtonMatrix.Cells;
			cells [0].Title = Strings.clouddrive_desktop_preferences_bandwidth_dont_limit_title;
			cells [1].Title = Strings.clouddrive_desktop_preferences_bandwidth_limit_to_title;


			_downloadRateInputField = new NSTextField {
				TranslatesAutoresizingMaskIntoConstraints = false,
				Editable = false,
				Selectable = false,
				DrawsBackground = true,
				Bezeled = false,
				Font = NSFont.SystemFontOfSize(13f),
				TextColor = UIExtensions.NonSelectableTextColor,
				BackgroundColor = NSColor.White,				
				Alignment = NSTextAlignment.Center
			};

			_downloadRateKbsLabel = new NSTextField { 
				TranslatesAutoresizingMaskIntoConstraints = false,
				Editable = false,
				Selectable = false,
				DrawsBackground = false,
				Bezeled = false,
				StringValue = Strings.clouddrive_desktop_preferences_bandwidth_rate,
				Font = NSFont.SystemFontOfSize(13f),
				TextColor = UIExtensions.NormalNonTitleTextColor,
				Alignment = NSTextAlignment.Left
			};

			// Label is the text NSTabViewItem shows on the tab itself.
			Label = Strings.clouddrive_desktop_preferences_bandwidth_title;

			// Every control joins View here, ahead of CreateConstraints, so the constraints there
			// can refer to them.
			View.AddSubview(_uploadTitleLabel);
			View.AddSubview(_uploadSliderTitleLabel);
			View.AddSubview(_uploadSlider);
			View.AddSubview(_uploadRateLabel);
			View.AddSubview(_uploadToggleButtonMatrix);
			View.AddSubview(_uploadRateInputField);
			View.AddSubview(_uploadRateKbsLabel);

			View.AddSubview(_downloadTitleLabel);
			View.AddSubview(_downloadSliderTitleLabel);
			View.AddSubview(_downloadSlider);
			View.AddSubview(_downloadRateLabel);
			View.AddSubview(_downloadToggleButtonMatrix);
			View.AddSubview(_downloadRateInputField);
			View.AddSubview(_downloadRateKbsLabel);
		}
		

		/// <summary>
		/// Chains each control to an earlier one. Worked through for uploads: the title sits 50
		/// points from the top and leading edges, the slider caption 10 below it and indented to
		/// 60, and the slider starts 60 + 180 + 20 = 260 points in and is 260 wide. The rate label
		/// sits 20 below the caption, the matrix 20 to its right with the same top, then the
		/// 70-wide field and the unit label follow 5 points apart.
		/// </summary>
		void CreateConstraints()
		{
			// No constraint ties any control to View's trailing or bottom edge; everything hangs
			// from the top-leading corner.
			View.AddConstraints(new[] {
				NSLayoutConstraint.Create(_uploadTitleLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 50),
				NSLayoutConstraint.Create(_uploadTitleLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 50),

				NSLayoutConstraint.Create(_uploadSliderTitleLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _uploadTitleLabel, NSLayoutAttribute.Bottom, 1, 10),
				NSLayoutConstraint.Create(_uploadSliderTitleLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _uploadTitleLabel, NSLayoutAttribute.Leading, 1, 10),
				NSLayoutConstraint.Create(_uploadSliderTitleLabel, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 60),
				NSLayoutConstraint.Create(_uploadSliderTitleLabel, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 180),

				NSLayoutConstraint.Create(_uploadSlider, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _uploadSliderTitleLabel, NSLayoutAttribute.Trailing, 1, 20),
				NSLayoutConstraint.Create(_uploadSlider, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _uploadSliderTitleLabel, NSLayoutAttribute.Top, 1, 0),
				NSLayoutConstraint.Create(_uploadSlider, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 260),
				NSLayoutConstraint.Create(_uploadSlider, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 40),

				NSLayoutConstraint.Create(_uploadRateLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _uploadSliderTitleLabel, NSLayoutAttribute.Bottom, 1, 20),
				NSLayoutConstraint.Create(_uploadRateLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _uploadSliderTitleLabel, NSLayoutAttribute.Leading, 1, 0),
				NSLayoutConstraint.Create(_uploadRateLabel, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 60),
				NSLayoutConstraint.Create(_uploadRateLabel, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 180),

				NSLayoutConstraint.Create(_uploadToggleButtonMatrix, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _uploadRateLabel, NSLayoutAttribute.Top, 1, 0),
				NSLayoutConstraint.Create(_uploadToggleButtonMatrix, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _uploadRateLabel, NSLayoutAttribute.Trailing, 1, 20),

				NSLayoutConstraint.Create(_uploadRateInputField, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _uploadToggleButtonMatrix, NSLayoutAttribute.Bottom, 1, 0),
				NSLayoutConstraint.Create(_uploadRateInputField, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _uploadToggleButtonMatrix, NSLayoutAttribute.Trailing, 1, 5),
				NSLayoutConstraint.Create(_uploadRateInputField, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 70),

				NSLayoutConstraint.Create(_uploadRateKbsLabel, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _uploadRateInputField, NSLayoutAttribute.Bottom, 1, 0),
				NSLayoutConstraint.Create(_uploadRateKbsLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _uploadRateInputField, NSLayoutAttribute.Trailing, 1, 5),

				NSLayoutConstraint.Create(_downloadTitleLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _uploadRateKbsLabel, NSLayoutAttribute.Bottom, 1, 45),
				NSLayoutConstraint.Create(_downloadTitleLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _uploadTitleLabel, NSLayoutAttribute.Leading, 1, 0),

				NSLayoutConstraint.Create(_downloadSliderTitleLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _downloadTitleLabel, NSLayoutAttribute.Bottom, 1, 10),
				NSLayoutConstraint.Create(_downloadSliderTitleLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _downloadTitleLabel, NSLayoutAttribute.Leading, 1, 10),
				NSLayoutConstraint.Create(_downloadSliderTitleLabel, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 60),
				NSLayoutConstraint.Create(_downloadSliderTitleLabel, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 180),

				NSLayoutConstraint.Create(_downloadSlider, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _downloadSliderTitleLabel, NSLayoutAttribute.Trailing, 1, 20),
				NSLayoutConstraint.Create(_downloadSlider, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _downloadSliderTitleLabel, NSLayoutAttribute.Top, 1, 0),
				NSLayoutConstraint.Create(_downloadSlider, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 260),
				NSLayoutConstraint.Create(_downloadSlider, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 40),

				NSLayoutConstraint.Create(_downloadRateLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _downloadSliderTitleLabel, NSLayoutAttribute.Bottom, 1, 20),
				NSLayoutConstraint.Create(_downloadRateLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _downloadSliderTitleLabel, NSLayoutAttribute.Leading, 1, 0),
				NSLayoutConstraint.Create(_downloadRateLabel, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 60),
				NSLayoutConstraint.Create(_downloadRateLabel, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 180),

				NSLayoutConstraint.Create(_downloadToggleButtonMatrix, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _downloadRateLabel, NSLayoutAttribute.Top, 1, 0),
				NSLayoutConstraint.Create(_downloadToggleButtonMatrix, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _downloadRateLabel, NSLayoutAttribute.Trailing, 1, 20),

				NSLayoutConstraint.Create(_downloadRateInputField, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _downloadToggleButtonMatrix, NSLayoutAttribute.Bottom, 1, 0),
				NSLayoutConstraint.Create(_downloadRateInputField, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _downloadToggleButtonMatrix, NSLayoutAttribute.Trailing, 1, 5),
				NSLayoutConstraint.Create(_downloadRateInputField, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 70),

				NSLayoutConstraint.Create(_downloadRateKbsLabel, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _downloadRateInputField, NSLayoutAttribute.Bottom, 1, 0),
				NSLayoutConstraint.Create(_downloadRateKbsLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _downloadRateInputField, NSLayoutAttribute.Trailing, 1, 5),
			});
		}

		/// <summary>
		/// Gives a slider its range, value and one tick mark per integer, then adds a number label
		/// under each tick. Example: min 1 and max 5 give 5 ticks and labels "1" through "5", each
		/// 245 / 4 = 61.25 points after the last. Each call adds a new set of labels to View and
		/// keeps no reference to them.
		/// </summary>
		public void SetSliderAndLabels(NSSlider slider, int min, int max, int value)
		{
			if(slider == null)
			{
				// A null slider fails here, before any label or constraint is created.
				throw new ArgumentNullException("slider", "[NullGuard] slider is null.");
			}

			// An inverted range collapses to the single value min, giving one tick and one label.
			// This also keeps the spacing division below from dividing by zero.
			if(max < min)
				max = min;

			slider.MinValue = min;
			slider.MaxValue = max;
			// The range is set before the value, so IntValue is applied against the new bounds.
			// value itself is not checked here.
			slider.IntValue = value;

			// One tick per integer. Together with AllowsTickMarkValuesOnly, the slider stops only
			// at whole numbers, for example 11 stops for min 0 and max 10.
			slider.TickMarksCount = max - min + 1;

			// One label per integer from min through max inclusive, so labels.Count always equals
			// TickMarksCount.
			var labels = new List<NSTextField>();
			for(int i = min; i <= max; i++)
			{
				labels.Add(new NSTextField { 
					TranslatesAutoresizingMaskIntoConstraints = false,
					Editable = false,
					Selectable = false,
					DrawsBackground = false,
					Bezeled = false,
					StringValue = i.ToString(),
					Font = NSFont.SystemFontOfSize(12f),
					TextColor = UIExtensions.PrimaryTextColor,
					Alignment = NSTextAlignment.Left
				});
			}

			// The labels are added to View before the constraints that refer to them.
			for(int i = 0; i < labels.Count; i++)
			{
				View.AddSubview(labels[i]);
			}

			// labels[0] always exists because the range holds at least one value. The first label
			// starts 5 points in from the slider's leading edge, just below its bottom.
			View.AddConstraint(NSLayoutConstraint.Create(labels[0], NSLayoutAttribute.Leading, NSLayoutRelation.Equal, slider, NSLayoutAttribute.Leading, 1, 5));
			View.AddConstraint(NSLayoutConstraint.Create(labels[0], NSLayoutAttribute.Top, NSLayoutRelation.Equal, slider, NSLayoutAttribute.Bottom, 1, 0));
			for(int i = 1; i < labels.Count; i++)
			{
				// Each label's leading edge is 245 / (Count - 1) points after the previous one,
				// spreading the labels over 245 of the slider's 260 points. For min 0 and max 10
				// that is 24.5 points. The 245f literal keeps this a floating-point division.
				View.AddConstraint(NSLayoutConstraint.Create(labels[i], NSLayoutAttribute.Leading, NSLayoutRelation.Equal, labels[i-1], NSLayoutAttribute.Leading, 1, 245f / (labels.Count - 1)));
				View.AddConstraint(NSLayoutConstraint.Create(labels[i], NSLayoutAttribute.Top, NSLayoutRelation.Equal, slider, NSLayoutAttribute.Bottom, 1, 0));
			}
		}

		/// <summary>
		/// Reads and writes the "don't limit" cell's state directly. The getter is true only for
		/// On, so a Mixed state reads as false.
		/// </summary>
		public bool UploadRateDontLimitCheck { 
			get { return ((NSButtonCell)_uploadToggleButtonMatrix[0, 0]).State == NSCellStateValue.On; } 
			set { ((NSButtonCell)_uploadToggleButtonMatrix[0, 0]).State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
		}

		/// <summary>
		/// Same pattern for the "limit to" cell in row 1 of the upload matrix.
		/// </summary>
		public bool UploadRateLimitToCheck { 
			get { return ((NSButtonCell)_uploadToggleButtonMatrix[1, 0]).State == NSCellStateValue.On; } 
			set { ((NSButtonCell)_uploadToggleButtonMatrix[1, 0]).State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
		}

		/// <summary>
		/// Download counterpart of UploadRateDontLimitCheck, using row 0 of the download matrix.
		/// </summary>
		public bool DownloadRateDontLimitCheck { 
			get { return ((NSButtonCell)_downloadToggleButtonMatrix[0, 0]).State == NSCellStateValue.On; } 
			set { ((NSButtonCell)_downloadToggleButtonMatrix[0, 0]).State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
		}

		/// <summary>
		/// Download counterpart of UploadRateLimitToCheck, using row 1 of the download matrix.
		/// </summary>
		public bool DownloadRateLimitToCheck { 
			get { return ((NSButtonCell)_downloadToggleButtonMatrix[1, 0]).State == NSCellStateValue.On; } 
			set { ((NSButtonCell)_downloadToggleButtonMatrix[1, 0]).State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
		}

		/// <summary>
		/// Declared with new, so it hides the base Dispose rather than overriding it. A call
		/// through an NSTabViewItem or IDisposable reference runs only the base Dispose and skips
		/// these six controls.
		/// </summary>
		new public void Dispose()
		{
			_uploadToggleButtonMatrix.Dispose();
			_downloadToggleButtonMatrix.Dispose();
			_uploadRateInputField.Dispose();
			_downloadRateInputField.Dispose();
			_uploadSlider.Dispose();
			_downloadSlider.Dispose();
			// The base Dispose runs last, after the six controls created in CreateAndAddViews are
			// released.
			base.Dispose();
		}
	}
}
