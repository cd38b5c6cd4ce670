/*
 * Builds the root view of the drive window in one of two layouts, chosen once by the view model's
 * EnableCXUploadSimplification flag. One layout uses stack views for the header, footer and body
 * over rounded backgrounds; the other pins the header, navigation menu, drive screen and footer
 * with explicit constraints. Over that base it adds and removes transient layers: a folder picker
 * whose choice comes back as an awaited string, drag-and-drop and scanning overlays, self-closing
 * toasts, a feedback panel and header banners. Many members rely on fields that only one layout
 * creates, so the same flag is re-checked in most of them.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using AppKit;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.DragDrop;
using Amazon.CloudDrive.UI.Feedback;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.NavMenuWindow;
using Amazon.CloudDrive.UI.DriveWindow.PickerViews;
using Amazon.CloudDrive.UI.Utilities;
using ReactiveUI;
using Serilog;
using Splat;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
	/// <summary>
	/// Marks the class and all its members as used implicitly, so JetBrains tooling does not flag
	/// members that are only reached from outside code.
	/// </summary>
	[JetBrains.Annotations.UsedImplicitly(JetBrains.Annotations.ImplicitUseTargetFlags.WithMembers)]
	public class DriveMainView : NSView
	{
		/// <summary>
		/// The view model is required, and its flag picks the layout here. Dispose and many later
		/// methods read the same flag to decide which fields exist, so their checks must agree with
		/// the choice made in this constructor.
		/// </summary>
		public DriveMainView(DriveWindowViewModel viewModel)
		{
			if (viewModel == null)
			{
				throw new ArgumentNullException(nameof(viewModel));
			}

			_viewModel = viewModel;

			// The stack-view layout takes this branch; the older layout with the navigation menu
			// takes the else branch.
			if (_viewModel.EnableCXUploadSimplification)
			{
				InitializeViews();
			}
			else
			{
				Initialize();
			}
		}

		/// <summary>
		/// Builds the older layout over the given frame; this constructor assigns no view model.
		/// </summary>
		public DriveMainView(CoreGraphics.CGRect frame) : base(frame)
		{
			Initialize();
		}

		/// <summary>
		/// Unlike SetScreen, this uses no null-conditional, so it needs the drive screen view to
		/// exist (it is nulled in Dispose).
		/// </summary>
		public void SelectScreen(Screen screenType)
		{
			_driveScreenView.SelectScreen(screenType);
		}

		/// <summary>
		/// Order matters: CreateDriveScreenView constrains against _header and _footerView, and
		/// CreateNavigationMenuView against those plus _driveScreenView. Building them in another
		/// order would pass null views to the constraint factories.
		/// </summary>
		private void Initialize()
		{
			// The root keeps autoresizing so its superview sizes it by frame, while every child
			// below sets this to false and is placed by constraints.
			TranslatesAutoresizingMaskIntoConstraints = true;

			// The subjects must exist before CreateHeaderView, because the pause and resume button
			// subscriptions call OnNext on _onPauseResumeClick.
			_onPauseResumeClick = new Subject<bool>();
			_onFooterPauseResumeClick = new Subject<Unit>();

			CreateHeaderView();
			CreateFooterSimplificationView();
			CreateDriveScreenView();
			CreateNavigationMenuView();

			// Runs a layout pass now so child frames are computed before anything reads them, such
			// as _footerView.Frame.Height in the toast and feedback animations.
			LayoutSubtreeIfNeeded();
		}

		/// <summary>
		/// Builds the stack-view layout. InitializeLayout must run first because the three Create
		/// calls receive the stack views it makes. Only _onPauseResumeClick is created here;
		/// _onFooterPauseResumeClick stays null in this layout.
		/// </summary>
		private void InitializeViews()
		{
			// Records a health metric of 1 every time this layout is built.
			App.AddHealthMetric(
				HealthMetrics.CXSimplification.InitializeMainView,
				1);

			_onPauseResumeClick = new Subject<bool>();

			TranslatesAutoresizingMaskIntoConstraints = true;

			InitializeLayout();
			CreateHeaderView(_headerStackView);
			CreateFooterSimplificationView(_footerStackView);
			CreateDriveScreenView(_bodyStackView);
			
			LayoutSubtreeIfNeeded();
		}

		/// <summary>
		/// With disposing true, it releases subjects, subviews, overlays, the picker and the
		/// feedback panel; the stack views exist only in the new layout, hence the flag check.
		/// Fields are nulled whether or not disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_onPauseResumeClick?.Dispose();
				_onFooterPauseResumeClick?.Dispose();

				// Detaches every child from this view before the children are disposed one by one
				// below.
				this.RemoveAllSubviews();
				// Passing false skips the close animation, so the toast and its countdown timer
				// are released at once instead of in an animation callback.
				CloseToastView(false);

				_header?.Dispose();
				_lseBanner?.Dispose();
				_dividerHeaderBottom?.Dispose();
				_driveAccountButton?.Dispose();
				_logoImageView?.Dispose();
				_driveScreenView?.Dispose();
				_navMenuViewController?.Dispose();
				_dividerFooterTop?.Dispose();
				_quotaUsageView?.Dispose();
				_footerView?.Dispose();
				_pauseAllButton?.Dispose();
				_resumeAllButton?.Dispose();
				_storageUsageViewScope?.Dispose();
				// These three helpers tolerate having nothing to remove, so Dispose can call them
				// in any state.
				RemoveDragDropOverlay();
				ClosePicker();
				CloseFeedback();

				if (_viewModel.EnableCXUploadSimplification)
				{
					_mainStackView?.Dispose();
					_headerStackView?.Dispose();
					_footerStackView?.Dispose();
					_bodyStackView?.Dispose();
				}
			}
			_onPauseResumeClick = null;
			_onFooterPauseResumeClick = null;
			_header = null;
			_lseBanner = null;
			_dividerHeaderBottom = null;
			_logoImageView = null;
			_driveAccountButton = null;
			_navMenuViewController = null;
			_driveScreenView = null;
			_quotaUsageView = null;
			_dividerFooterTop = null;
			_footerView = null;
			_pauseAllButton = null;
			_resumeAllButton = null;
			_storageUsageViewScope = null;

			if (_viewModel.EnableCXUploadSimplification)
			{
				_mainStackView = null;
				_headerStackView = null;
				_footerStackView = null;
				_bodyStackView = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Shows a folder picker over the body and completes with pickerViewModel.SelectedNodeId
		/// when the primary button is clicked, or with an empty string on cancel. The view work is
		/// marshalled to the main thread. If neither button ever fires, the returned task never
		/// completes. A picker controller that is still open is reused with its original view
		/// model.
		/// </summary>
		public async Task<string> ShowPicker(CloudDrivePickerViewModel pickerViewModel)
		{
			if (pickerViewModel == null)
			{
				throw new ArgumentNullException(nameof(pickerViewModel));
			}

			// The completion source links the two button streams to the single awaited result;
			// whichever button fires first decides it.
			var tcs = new TaskCompletionSource<string>();
			InvokeOnMainThread(() =>
			{
				_cloudPickerScope = new CompositeDisposable();
				_folderPickerViewController = _folderPickerViewController ?? new FolderPickerViewController(pickerViewModel)
				{
					PickerTitle = Resources.Strings.clouddrive_desktop_clouddrivepicker_selectlocationmessage,
					PrimaryActionButtonText = Resources.Strings.clouddrive_desktop_clouddrivepicker_selectbutton,
					CanCreateNewFolders = true
				};

				_folderPickerViewController.View.SetBackgroundColor(UIExtensions.BackgroundColor);

				// Observed on the main thread because ClosePicker removes and disposes views.
				_folderPickerViewController.PrimaryButtonClicked
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(_ =>
					{
						// ClosePicker disposes _cloudPickerScope, which ends both button
						// subscriptions before the result is published. The node id is still read
						// from pickerViewModel, which the picker controller does not own.
						ClosePicker();
						tcs.SafeSetResult(pickerViewModel.SelectedNodeId);
					})
					.WithScope(_cloudPickerScope);

				_folderPickerViewController.CancelClicked
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(_ =>
					{
						ClosePicker();
						tcs.SafeSetResult(string.Empty);
					})
					.WithScope(_cloudPickerScope);

				// The picker view is added last, so it sits above the existing content.
				AddSubview(_folderPickerViewController.View);
				AddConstraints(GetCloudPickerConstraints());
			});

			var result = await tcs.Task;
			return result;
		}

		/// <summary>
		/// Safe to call with no picker open. Clearing _cloudPickerViewConstraints matters: the
		/// cached constraints reference the old controller's view, and the next ShowPicker must
		/// build new ones against its new view.
		/// </summary>
		private void ClosePicker()
		{
			_cloudPickerScope?.Dispose();
			_folderPickerViewController?.View.RemoveFromSuperview();
			_folderPickerViewController?.Dispose();

			_cloudPickerScope = null;
			_folderPickerViewController = null;

			_cloudPickerViewConstraints = null;
		}

		/// <summary>
		/// The constraints are built once per picker and cached until ClosePicker. In the new
		/// layout the picker runs from the main stack's top (so it covers the header) down to the
		/// body's bottom, between the body's sides. In the older layout it spans the full width
		/// from this view's top to the footer's top, leaving the footer visible.
		/// </summary>
		private NSLayoutConstraint[] GetCloudPickerConstraints()
		{
			if (_viewModel.EnableCXUploadSimplification)
			{
				_cloudPickerViewConstraints = _cloudPickerViewConstraints ?? new[]
				{
					_folderPickerViewController.View
						.SameTopAs(_mainStackView),
					_folderPickerViewController.View
						.SameBottomAs(_bodyStackView),
					_folderPickerViewController.View
						.SameLeftAs(_bodyStackView),
					_folderPickerViewController.View
						.SameRightAs(_bodyStackView)
				};

				return _cloudPickerViewConstraints;
			}

			_cloudPickerViewConstraints = _cloudPickerViewConstraints ?? new[]
				{
					NSLayoutConstraint.Create(
						_folderPickerViewController.View,
						NSLayoutAttribute.Top,
						NSLayoutRelation.Equal,
						this,
						NSLayoutAttribute.Top,
						1,
						0),
					NSLayoutConstraint.Create(
						_folderPickerViewController.View,
						NSLayoutAttribute.Bottom,
						NSLayoutRelation.Equal,
						_footerView,
						NSLayoutAttribute.Top,
						1,
						0),
					NSLayoutConstraint.Create(
						_folderPickerViewController.View,
						NSLayoutAttribute.Leading,
						NSLayoutRelation.Equal,
						this,
						NSLayoutAttribute.Leading,
						1,
						0),
					NSLayoutConstraint.Create(
						_folderPickerViewController.View,
						NSLayoutAttribute.Trailing,
						NSLayoutRelation.Equal,
						this,
						NSLayoutAttribute.Trailing,
						1,
						0)
					};

			return _cloudPickerViewConstraints;
		}

		/// <summary>
		/// A drag that ends, whether or not it was dropped, takes down whichever drag overlay the
		/// current layout uses.
		/// </summary>
		public override void DraggingEnded(INSDraggingInfo sender)
		{
			if (sender == null)
			{
				throw new ArgumentNullException(nameof(sender));
			}
			RemoveDragDropOverlay();
		}

		/// <summary>
		/// AppKit uses the returned operation to decide whether a drop is allowed; None refuses it.
		/// </summary>
		public override NSDragOperation DraggingEntered(INSDraggingInfo sender)
		{
			if (sender == null)
			{
				throw new ArgumentNullException(nameof(sender));
			}
			return AcceptsDrag(sender);
		}

		/// <summary>
		/// Refuses drags while a scan overlay or the picker is shown, or when any screen other than
		/// Backup is selected. Otherwise it offers Copy only if the pasteboard holds file names.
		/// For example, three dragged files on the Backup screen give Copy, show the overlay and
		/// log a count of 3; dragged text gives None, shows no overlay, yet still logs its item
		/// count.
		/// </summary>
		private NSDragOperation AcceptsDrag(INSDraggingInfo sender)
		{
			if (_dragDropScanningOverlayView != null || _folderPickerViewController?.View != null || _driveScreenView.SelectedScreen != Screen.Backup)
			{
				return NSDragOperation.None;
			}

			var items = sender.DraggingPasteboard;

			var operation = items.Types.Contains(NSPasteboard.NSFilenamesType)
				? NSDragOperation.Copy
				: NSDragOperation.None;

			if (operation != NSDragOperation.None)
			{
				ShowDragDropOverlay();
			}

			// Both metrics are recorded on every drag that passes the guard above, whether it is
			// accepted or not, and are keyed by the active tab.
			App.AddHealthMetricWithPivot(
				HealthMetrics.DragDrop.PathsCount,
				_viewModel.ActiveTab,
				items.PasteboardItems.Length);

			App.AddBusinessMetric(
				BusinessMetrics.DragAndDropFilesCount,
				items.PasteboardItems.Length,
				pageName: _viewModel.ActiveTab.ToString());

			return operation;
		}

		/// <summary>
		/// In the new layout this delegates to ShowDragDropOverlayView. In the older layout it
		/// first removes any existing overlay so only one exists, then pins a full-size overlay to
		/// all four edges of this view.
		/// </summary>
		private void ShowDragDropOverlay()
		{
			if (_viewModel.EnableCXUploadSimplification)
			{
				ShowDragDropOverlayView();
				return;
			}

			RemoveDragDropOverlay();

			_dragDropOverlayView = new DragDropOverlayView(_viewModel.DragDropOverlayViewModel);

			_dragDropOverlayViewConstraints = new[]
				{
					NSLayoutConstraint.Create(
						_dragDropOverlayView,
						NSLayoutAttribute.Top,
						NSLayoutRelation.Equal,
						this,
						NSLayoutAttribute.Top,
						1,
						0f),
					NSLayoutConstraint.Create(
						_dragDropOverlayView,
						NSLayoutAttribute.Leading,
						NSLayoutRelation.Equal,
						this,
						NSLayoutAttribute.Leading,
						1,
						0f),
					NSLayoutConstraint.Create(
						_dragDropOverlayView,
						NSLayoutAttribute.Trailing,
						NSLayoutRelation.Equal,
						this,
						NSLayoutAttribute.Trailing,
						1,
						0f),
					NSLayoutConstraint.Create(
						_dragDropOverlayView,
						NSLayoutAttribute.Bottom,
						NSLayoutRelation.Equal,
						this,
						NSLayoutAttribute.Bottom,
						1,
						0f)
				};

			AddSubview(_dragDropOverlayView);
			AddConstraints(_dragDropOverlayViewConstraints);
			// Bringing the window forward and activating the app, even while another app is
			// active, puts the drop target in front of the app the drag comes from.
			Window.MakeKeyAndOrderFront(this);
			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
			NeedsDisplay = true;
		}

		/// <summary>
		/// Constraints are removed before the view, and every step tolerates null, so this can be
		/// called when no overlay is shown.
		/// </summary>
		private void RemoveDragDropOverlay()
		{
			if (_viewModel.EnableCXUploadSimplification)
			{
				RemoveDragDropOverlayView();
				return;
			}

			if (_dragDropOverlayViewConstraints != null)
			{
				RemoveConstraints(_dragDropOverlayViewConstraints);
			}

			_dragDropOverlayView?.RemoveFromSuperview();
			_dragDropOverlayView?.Dispose();
			_dragDropOverlayView = null;
			_dragDropOverlayViewConstraints = null;
		}

		/// <summary>
		/// Covers the body stack view with a plain view in _dragDropOverlayColor and places a
		/// DragDropView over the backups table. The inner view's top is offset 52 points from the
		/// table's top, and its sides and bottom match the table. This needs _bodyStackView and the
		/// backup screen controller chain, both of which exist in the new layout.
		/// </summary>
		private void ShowDragDropOverlayView()
		{
			RemoveDragDropOverlayView();

			// This chain of properties must be non-null, which holds while the drive screen shows
			// its backup screen controller.
			var tableView = _driveScreenView.BackupScreenViewController.BackupScreenView.BackupsQuickViewController.BackupsTableView;

			_dragDropOverlayView = new NSView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				WantsLayer = true
			};

			_dragDropOverlayView.SetBackgroundColor(_dragDropOverlayColor);

			var dragDropView = new DragDropView(_viewModel.DragDropOverlayViewModel);

			AddSubview(_dragDropOverlayView);
			_dragDropOverlayView.AddSubview(dragDropView);

			_dragDropOverlayViewConstraints = new[]
			{
				_dragDropOverlayView.SameLeftAs(_bodyStackView),
				_dragDropOverlayView.SameTopAs(_bodyStackView),
				_dragDropOverlayView.SameRightAs(_bodyStackView),
				_dragDropOverlayView.SameBottomAs(_bodyStackView),

				dragDropView.SameLeftAs(tableView),
				dragDropView.SameRightAs(tableView),
				dragDropView.SameTopAs(tableView).Plus(52f),
				dragDropView.SameBottomAs(tableView)
			};

			AddConstraints(_dragDropOverlayViewConstraints);

			Window.MakeKeyAndOrderFront(this);
			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
			NeedsDisplay = true;
		}

		/// <summary>
		/// RemoveAllSubviews also takes out the inner DragDropView, which is held in no field and
		/// would otherwise stay attached.
		/// </summary>
		private void RemoveDragDropOverlayView()
		{
			if (_dragDropOverlayViewConstraints != null)
			{
				RemoveConstraints(_dragDropOverlayViewConstraints);
			}
			_dragDropOverlayView?.RemoveAllSubviews();
			_dragDropOverlayView?.RemoveFromSuperview();
			_dragDropOverlayView?.Dispose();
			_dragDropOverlayView = null;
			_dragDropOverlayViewConstraints = null;
		}

		/// <summary>
		/// Replaces any existing scan overlay with one spanning from below the header container to
		/// above the footer, and from the nav menu's leading edge to the drive screen's trailing
		/// edge. These are all fields of the older layout. While it is shown, AcceptsDrag refuses
		/// every drag.
		/// </summary>
		public void ShowDragDropScanningOverlay()
		{
			RemoveDragDropScanningOverlay();

			_dragDropScanningOverlayView = new DragDropScanningOverlay();

			AddSubview(_dragDropScanningOverlayView);

			_dragDropScanningOverlayConstraints = new[]
				{
					_dragDropScanningOverlayView.Below(_headerContainer),
					_dragDropScanningOverlayView.SameLeadingAs(_navMenuView),
					_dragDropScanningOverlayView.SameTrailingAs(_driveScreenView),
					_dragDropScanningOverlayView.Above(_footerView)
				};

			AddConstraints(_dragDropScanningOverlayConstraints);
		}

		public void RemoveDragDropScanningOverlay()
		{
			if (_dragDropScanningOverlayConstraints != null)
			{
				RemoveConstraints(_dragDropScanningOverlayConstraints);
			}

			_dragDropScanningOverlayView?.RemoveFromSuperview();
			_dragDropScanningOverlayView?.Dispose();
			_dragDropScanningOverlayView = null;
			_dragDropScanningOverlayConstraints = null;
		}

		/// <summary>
		/// Null throws; an empty message, or the Backup screen being selected, shows nothing. If a
		/// backup-started toast is already up, its text is refreshed and its 5-second countdown
		/// restarts. Any other toast, such as a global-toggle one, is disposed at once without
		/// animation and replaced.
		/// </summary>
		public void ShowOrRefreshBackupStartedToastView(string message, bool withPrefix)
		{
			if (message == null)
			{
				throw new ArgumentNullException(nameof(message));
			}

			if (string.IsNullOrEmpty(message) || _driveScreenView.SelectedScreen == Screen.Backup)
			{
				return;
			}

			// The same localized suffix is passed on every refresh; ToastView combines it with the
			// message and withPrefix.
			var backupCountSuffix = Resources.Strings.clouddrive_desktop_hometab_uploadstarted_messagetoast;

			if (_toastView != null && _toastView.ToastType == ToastType.BackupStartedToast)
			{
				_toastView.Refresh(message, backupCountSuffix, withPrefix);
				CloseToastView(5);
				return;
			}

			DisposeToastView();

			_toastView = new ToastView(ToastType.BackupStartedToast);
			_toastView.Refresh(message, backupCountSuffix, withPrefix);

			ShowToastView();
		}

		/// <summary>
		/// Same rules as the backup-started toast, but shown on every screen, and Refresh gets only
		/// the message.
		/// </summary>
		public void ShowOrRefreshGlobalToggleToastView(string message)
		{
			if (message == null)
			{
				throw new ArgumentNullException(nameof(message));
			}

			if (string.IsNullOrEmpty(message))
			{
				return;
			}

			if (_toastView != null && _toastView.ToastType == ToastType.GlobalToggleToast)
			{
				_toastView.Refresh(message);
				CloseToastView(5);
				return;
			}

			DisposeToastView();

			_toastView = new ToastView(ToastType.GlobalToggleToast);
			_toastView.Refresh(message);

			ShowToastView();
		}

		/// <summary>
		/// Also passed to FeedbackViewModel as its close callback. Animations are removed before
		/// the view leaves the hierarchy, and every step tolerates an already closed panel.
		/// </summary>
		private void CloseFeedback()
		{
			_feedbackViewController?.View?.Layer?.RemoveAllAnimations();
			_feedbackViewController?.View?.RemoveFromSuperview();
			_feedbackViewController?.View?.Dispose();
			_feedbackViewController?.Dispose();
			_feedbackViewController = null;
		}

		/// <summary>
		/// Only one feedback panel is shown at a time; further calls return while one is open.
		/// Services come from the Splat locator. The panel is 670 points wide, at least 70 tall and
		/// centered horizontally. Its bottom is tied to the footer's top with a +10 offset, the
		/// opposite sign of the toast's -10.
		/// </summary>
		public void ShowFeedbackView(FeedbackCampaign feedbackCampaign)
		{
			if (feedbackCampaign == null)
			{
				throw new ArgumentNullException(nameof(feedbackCampaign));
			}

			if (_feedbackViewController != null)
			{
				return;
			}

			var resolver = Locator.Current;
			var feedbackViewModel = new FeedbackViewModel(
				feedbackCampaign,
				resolver.GetService<IFeedbackService>(),
				CloseFeedback,
				resolver.GetService<ILogger>());

			_feedbackViewController = new FeedbackViewController(feedbackViewModel);

			var feedbackView = _feedbackViewController.View;

			AddSubview(feedbackView);
			AddConstraints(new[]
			{
				NSLayoutConstraint.Create(
					feedbackView,
					NSLayoutAttribute.Height,
					NSLayoutRelation.GreaterThanOrEqual,
					null,
					NSLayoutAttribute.NoAttribute,
					1,
					70f),
				NSLayoutConstraint.Create(
					feedbackView,
					NSLayoutAttribute.Width,
					NSLayoutRelation.Equal,
					null,
					NSLayoutAttribute.NoAttribute,
					1,
					670f),
				NSLayoutConstraint.Create(
					feedbackView,
					NSLayoutAttribute.CenterX,
					NSLayoutRelation.Equal,
					this,
					NSLayoutAttribute.CenterX,
					1,
					0)
			});

			NSAnimationContext.RunAnimation(context =>
			{
				context.Duration = 0.5;

				WantsLayer = true;
				feedbackView.WantsLayer = true;

				// The layer animation slides from this view's layer Y to that value plus the
				// footer height over 0.5 seconds, while the bottom constraint added in the same
				// context sets the final position.
				feedbackView.Layer.AddAnimation(UIExtensions.SlideY(Layer.Frame.Y, Layer.Frame.Y + _footerView.Frame.Height, 0.5), "moveUp");

				AddConstraint(
					NSLayoutConstraint.Create(
						feedbackView,
						NSLayoutAttribute.Bottom,
						NSLayoutRelation.Equal,
						_footerView,
						NSLayoutAttribute.Top,
						1,
						10)
				);
			});
		}

		/// <summary>
		/// Emits true from the header's pause button and false from its resume button. Those
		/// buttons exist only in the older layout, so in the new layout nothing here feeds the
		/// subject.
		/// </summary>
		public IObservable<bool> OnPauseResumeClick => _onPauseResumeClick;

		/// <summary>
		/// Comes from the FooterView, which both layouts create; the _onFooterPauseResumeClick
		/// subject plays no part in it.
		/// </summary>
		public IObservable<Unit> OnFooterPauseResumeClick => _footerSimplificationView.OnFooterPauseResumeClick;

		/// <summary>
		/// Applies to the older layout only. Exactly one of the two overlapping buttons is visible
		/// at a time: paused=true hides pause and shows resume. Both share the enabled state, so
		/// (enabled=false, paused=true) shows a disabled resume button.
		/// </summary>
		public void RefreshPauseResume(bool enabled, bool paused)
		{
			if (_viewModel.EnableCXUploadSimplification)
			{
				return;
			}

			_pauseAllButton.Hidden = paused;
			_resumeAllButton.Hidden = !paused;
			_pauseAllButton.Enabled = _resumeAllButton.Enabled = enabled;
		}

		/// <summary>
		/// The parameters are ordered (paused, enabled), the reverse of RefreshPauseResume.
		/// </summary>
		public void RefreshFooterPauseResumeButton(bool paused, bool enabled)
		{
			_footerSimplificationView.RefreshFooterPauseResumeButton(paused, enabled);
		}

		public void HideShowFooterPauseResumeButton(bool hide)
		{
			_footerSimplificationView.HideShowFooterPauseResumeButton(hide);
		}

		/// <summary>
		/// A no-op once Dispose has nulled the drive screen view.
		/// </summary>
		public void SetScreen(Screen screenType)
		{
			_driveScreenView?.SelectScreen(screenType);
		}

		/// <summary>
		/// The navigation menu exists only in the older layout, so the new layout returns early.
		/// </summary>
		public void HideSyncFromNavMenu()
		{
			if (_viewModel.EnableCXUploadSimplification)
			{
				return;
			}

			_navMenuViewController.View.ToggleSyncMenuItem(false, null);
		}

		/// <summary>
		/// _headerView is created only by the new layout's CreateHeaderView, so these two streams
		/// rely on that layout.
		/// </summary>
		public IObservable<Screen> OnMenuButtonClick => _headerView.OnMenuButtonClick;

		public IObservable<Unit> OnOpenPhotosOnWebButtonClick => _headerView.OnOpenPhotosOnWebButtonClick;

		/// <summary>
		/// Children are attached with AddSubview, not as arranged subviews, so the stack views do
		/// not position them; every placement comes from the constraints below. The main stack
		/// fills this view, and the header stack sits on top at HeaderHeight. The footer background
		/// is inset by Margins from the bottom and sides at FooterHeight. The body background lies
		/// between header and footer with the same side insets.
		/// </summary>
		private void InitializeLayout()
		{
			_mainStackView = new NSStackView
			{
				Identifier = "_mainStackView",
				WantsLayer = true,
				TranslatesAutoresizingMaskIntoConstraints = false
			};
			_mainStackView.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.BackgroundWindow));

			_headerStackView = new NSStackView
			{
				Identifier = "_headerStackView",
				WantsLayer = true,
				TranslatesAutoresizingMaskIntoConstraints = false,
				Orientation = NSUserInterfaceLayoutOrientation.Horizontal
			};
			_headerStackView.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.FAB));

			// The footer and body backgrounds differ only in which CornerRadius entries get
			// BorderRadius. Both draw a 1-point stroke and skip the base rectangle.
			var footerBackground = new RoundedNSView
			{
				CornerRadius = new LayoutParams
				{
					T = BorderRadius,
					R = BorderRadius,
					L = 0,
					B = 0
				},
				DrawBaseRect = false,
				BackgroundColor = UIExtensions.GetNSColor(Theme.Colors.FAB),
				StrokeColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4),
				StrokeWidth = 1
			};

			_footerStackView = new NSStackView
			{
				Identifier = "_footerStackView",
				WantsLayer = true,
				TranslatesAutoresizingMaskIntoConstraints = false,
				Orientation = NSUserInterfaceLayoutOrientation.Horizontal
			};

			var bodyBackground = new RoundedNSView
			{
				CornerRadius = new LayoutParams
				{
					T = 0,
					R = 0,
					L = BorderRadius,
					B = BorderRadius
				},
				DrawBaseRect = false,
				BackgroundColor = UIExtensions.GetNSColor(Theme.Colors.FAB),
				StrokeColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4),
				StrokeWidth = 1
			};

			_bodyStackView = new NSStackView
			{
				Identifier = "_bodyStackView",
				WantsLayer = true,
				TranslatesAutoresizingMaskIntoConstraints = false,
				Orientation = NSUserInterfaceLayoutOrientation.Horizontal
			};
			_bodyStackView.SetBackgroundColor(NSColor.Clear);

			AddSubview(_mainStackView);
			_mainStackView.AddSubview(_headerStackView);
			footerBackground.AddSubview(_footerStackView);
			_mainStackView.AddSubview(footerBackground);
			bodyBackground.AddSubview(_bodyStackView);
			_mainStackView.AddSubview(bodyBackground);

			// Kept in a field so ShowLargeScaleEventBanner can remove it and add one of a
			// different height; leaving both would give conflicting heights.
			_headerHeightConstraint = _headerStackView.WithHeight(HeaderHeight);

			AddConstraints(new[]
			{
				// begin _mainStackView
				_mainStackView.SameTopAs(this),
				_mainStackView.SameLeadingAs(this),
				_mainStackView.SameTrailingAs(this),
				_mainStackView.SameBottomAs(this),

				_headerStackView.SameTopAs(_mainStackView),
				_headerStackView.SameLeadingAs(_mainStackView),
				_headerStackView.SameTrailingAs(_mainStackView),
				_headerHeightConstraint,

				footerBackground.SameBottomAs(_mainStackView)
					.Plus(-Margins),
				footerBackground.SameLeadingAs(_mainStackView)
					.Plus(Margins),
				footerBackground.SameTrailingAs(_mainStackView)
					.Plus(-Margins),
				footerBackground.WithHeight(FooterHeight),

				_footerStackView.SameBottomAs(footerBackground)
					.Plus(8f),
				_footerStackView.SameLeadingAs(footerBackground)
					.Plus(8f),
				_footerStackView.SameTrailingAs(footerBackground)
					.Plus(-8f),
				_footerStackView.SameTopAs(footerBackground),

				bodyBackground.Below(_headerStackView)
					.Plus(Margins),
				bodyBackground.SameLeadingAs(_mainStackView)
					.Plus(Margins),
				bodyBackground.SameTrailingAs(_mainStackView)
					.Plus(-Margins),
				bodyBackground.Above(_footerStackView)
					.Plus(-Margins),

				_bodyStackView.SameTopAs(bodyBackground),
				_bodyStackView.SameLeadingAs(bodyBackground),
				_bodyStackView.SameTrailingAs(bodyBackground),
				_bodyStackView.SameBottomAs(bodyBackground)

				// end _mainStackView
			});
		}

		/// <summary>
		/// The header view keeps a fixed HeaderHeight and is tied to the top of the header stack.
		/// When the banner grows the stack to 64 + 40 = 104 points, the header stays 64 and the
		/// banner fills the lower 40.
		/// </summary>
		private void CreateHeaderView(NSStackView headerStackView)
		{
			_headerView = new HeaderView(_viewModel);
			_headerView.SetSyncButtonHidden(true);

			headerStackView.AddSubview(_headerView);

			AddConstraints(new[]
			{
				_headerView.SameLeftAs(headerStackView),
				_headerView.SameTopAs(headerStackView),
				_headerView.SameRightAs(headerStackView),
				_headerView.WithHeight(HeaderHeight)
			});
		}

		/// <summary>
		/// The footer view fills the footer stack on all four sides.
		/// </summary>
		private void CreateFooterSimplificationView(NSStackView footerStackView)
		{
			_footerSimplificationView = new FooterView(_viewModel);

			footerStackView.AddSubview(_footerSimplificationView);

			AddConstraints(new[]
			{
				_footerSimplificationView.SameLeftAs(footerStackView),
				_footerSimplificationView.SameTopAs(footerStackView),
				_footerSimplificationView.SameRightAs(footerStackView),
				_footerSimplificationView.SameBottomAs(footerStackView)
			});
		}

		/// <summary>
		/// Starts on the Backup screen, which is where AcceptsDrag accepts drops and where
		/// backup-started toasts are suppressed.
		/// </summary>
		private void CreateDriveScreenView(NSStackView windowStackView)
		{
			_driveScreenView = new DriveScreenView(_viewModel);
			_driveScreenView.SelectScreen(Screen.Backup);

			windowStackView.AddSubview(_driveScreenView);

			AddConstraints(new[]
			{
				_driveScreenView.SameLeftAs(windowStackView),
				_driveScreenView.SameRightAs(windowStackView),
				_driveScreenView.SameTopAs(windowStackView),
				_driveScreenView.SameBottomAs(windowStackView)
			});
		}

		/// <summary>
		/// The container has a fixed height of 70, and the header's bottom is only bounded below it
		/// (OrLessThan). This leaves room for a banner placed under the container, whose own
		/// constraint to the header's bottom then sets the header's height. Pause and resume share
		/// one spot, 20 points left of the account button, and RefreshPauseResume keeps one of them
		/// hidden.
		/// </summary>
		private void CreateHeaderView()
		{
			_header = new NSStackView
			{
				Identifier = "_header",
				WantsLayer = true,
				TranslatesAutoresizingMaskIntoConstraints = false,
				Orientation = NSUserInterfaceLayoutOrientation.Horizontal
			};
			_header.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.Background));

			_headerContainer = new NSView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_header"
			};
			_headerContainer.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.Background));

			_logoImageView = new NSImageView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_logoImageView",
				Image = Images.Assets[ImageType.AmazonPhotosLogo],
				ImageAlignment = NSImageAlignment.Center,
				ImageFrameStyle = NSImageFrameStyle.None
			};

			_dividerHeaderBottom = new NSBox
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_dividerHeaderBottom",
				BoxType = NSBoxType.NSBoxCustom,
				TitlePosition = NSTitlePosition.NoTitle,
				BorderType = NSBorderType.NoBorder,
				FillColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4)
			};

			_driveAccountButton = new DriveAccountButton(_viewModel);

			_pauseAllButton = DriveButton.HyperlinkButton(Resources.Strings.clouddrive_desktop_pause_allactivity, 14);
			// These subscriptions last as long as the buttons, and each click is forwarded to
			// _onPauseResumeClick.
			_pauseAllButton
				.AsObservable()
				.Subscribe(_ => _onPauseResumeClick.OnNext(true));
			_pauseAllButton.SetIdentifier("MainView_PauseAllActivity_Button");
			_resumeAllButton = DriveButton.HyperlinkButton(Resources.Strings.clouddrive_desktop_resume_allactivity, 14);
			_resumeAllButton
				.AsObservable()
				.Subscribe(_ => _onPauseResumeClick.OnNext(false));
			_resumeAllButton.SetIdentifier("MainView_ResumeAllActivity_Button");

			_headerContainer.AddSubview(_logoImageView);
			_headerContainer.AddSubview(_dividerHeaderBottom);
			_headerContainer.AddSubview(_driveAccountButton);
			_headerContainer.AddSubview(_pauseAllButton);
			_headerContainer.AddSubview(_resumeAllButton);

			AddConstraints(new[]
			{
				_headerContainer.SameTopAs(_header),
				_headerContainer.WithHeight(70),
				_headerContainer.SameLeadingAs(_header),
				_headerContainer.SameTrailingAs(_header),
				_headerContainer.SameBottomAs(_header).OrLessThan(),

				_dividerHeaderBottom.SameBottomAs(_headerContainer),
				_dividerHeaderBottom.WithHeight(1),
				_dividerHeaderBottom.SameLeadingAs(_headerContainer),
				_dividerHeaderBottom.SameTrailingAs(_headerContainer),

				_logoImageView.CenteredVertically(_headerContainer),
				_logoImageView.SameLeadingAs(_headerContainer).Plus(20),
				_logoImageView.WithWidth(160),

				_driveAccountButton.CenteredVertically(_headerContainer),
				_driveAccountButton.SameTrailingAs(_headerContainer).Plus(-20),

				_pauseAllButton.CenteredVertically(_headerContainer),
				_pauseAllButton.ToTheLeftOf(_driveAccountButton).Plus(-20),				
				
				_resumeAllButton.CenteredVertically(_headerContainer),
				_resumeAllButton.ToTheLeftOf(_driveAccountButton).Plus(-20)
			});
			_header.AddSubview(_headerContainer);

			AddSubview(_header);

			AddConstraints(new[]
			{
				_header.SameTopAs(this),
				_header.SameLeadingAs(this),
				_header.SameTrailingAs(this)
			});
		}

		/// <summary>
		/// Used with the new layout's header stack. Showing first removes both secondary banners,
		/// which the LSE banner outranks. It then swaps the header height constraint from 64 to 104
		/// and puts the 40-point banner at the bottom of the stack. Hiding removes the banner and
		/// restores the 64-point constraint. The old constraint is removed first each time so two
		/// heights never compete.
		/// </summary>
		public void ShowLargeScaleEventBanner(bool visible)
		{
			if (visible)
			{
				RemoveSecondaryBanners();

				RemoveConstraint(_headerHeightConstraint);

				_lseBanner = new LseBannerView(_viewModel.LseBannerViewModel);

				_headerStackView.AddSubview(_lseBanner);

				_headerHeightConstraint = _headerStackView.WithHeight(HeaderHeight + LSEBannerHeight);

				AddConstraints(new[]
				{
					_lseBanner.SameBottomAs(_headerStackView),
					_lseBanner.SameLeadingAs(_headerStackView),
					_lseBanner.SameTrailingAs(_headerStackView),
					_lseBanner.WithHeight(LSEBannerHeight),
					_headerHeightConstraint
				});
			}
			else
			{
				RemoveConstraint(_headerHeightConstraint);

				_lseBanner?.RemoveFromSuperview();
				_lseBanner?.Dispose();
				_lseBanner = null;

				_headerHeightConstraint = _headerStackView.WithHeight(HeaderHeight);

				AddConstraint(_headerHeightConstraint);
			}
		}

		/// <summary>
		/// The older layout's version: the banner goes under _headerContainer inside _header, and
		/// pinning it to the header's bottom makes the header grow by 40 points. No height
		/// constraint needs swapping.
		/// </summary>
		public void ShowLseBanner(bool visible)
		{
			if (visible)
			{
				RemoveSecondaryBanners();

				_lseBanner = new LseBannerView(_viewModel.LseBannerViewModel);
				_header.AddSubview(_lseBanner);

				AddConstraints(new[]
				{
					_lseBanner.Below(_headerContainer),
					_lseBanner.WithHeight(LSEBannerHeight),
					_lseBanner.SameBottomAs(_header),
					_lseBanner.SameLeadingAs(_header),
					_lseBanner.SameTrailingAs(_header)
				});
			}
			else
			{
				_lseBanner?.RemoveFromSuperview();
				_lseBanner?.Dispose();
				_lseBanner = null;
			}
		}
		
		/// <summary>
		/// True only when the view model wants this banner and the banner view currently exists.
		/// </summary>
		private bool HasSyncToBackupMigrationBanner()
		{
			return _viewModel.SyncToBackupMigrationBannerViewModel.ShouldShowSyncToBackupMigrationBanner
				&& _syncToBackupMigrationBanner != null;
		}

		private bool HasSyncDeprecationBanner()
		{
			return _viewModel.SyncDeprecationBannerViewModel.ShouldShowSyncDeprecationBanner
				   && _syncDeprecationBanner != null;
		}

		/// <summary>
		/// Showing does nothing if an LSE banner or this banner already exists, so there is never a
		/// duplicate and the LSE banner wins. All subscriptions go into
		/// _syncDeprecationBannerScope, and hiding disposes that scope. The cached constraints are
		/// just dropped, since removing the banner from its superview removes the constraints that
		/// involve it.
		/// </summary>
		public void SetSyncDeprecationBannerVisibility(bool visible)
		{
			if (visible)
			{
				// Don't show a secondary banner if a primary banner is already displayed.
				if (_lseBanner != null || _syncDeprecationBanner != null)
				{
					return;
				}

				_syncDeprecationBanner = new SyncDeprecationBannerView(_viewModel.SyncDeprecationBannerViewModel);
				_header.AddSubview(_syncDeprecationBanner);

				SetSyncDeprecationBannerConstraints();

				_syncDeprecationBannerScope = new CompositeDisposable();

				// If the banner exposes no close stream, the null-conditional skips wiring the
				// close action.
				_syncDeprecationBanner.OnCloseButtonClicked?
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(_ =>
					{
						_viewModel.SyncDeprecationBannerViewModel.DismissSyncBannerDeprecationMessage();
						// Hides through this same method, which also disposes the scope that holds
						// this subscription.
						SetSyncDeprecationBannerVisibility(false);
					})
					.WithScope(_syncDeprecationBannerScope);

				// On each distinct treatment value the hyperlink is shown only when it equals
				// exactly "T2". Each change also adds another hyperlink-click subscription to the
				// scope, all of which end when the banner is hidden.
				_viewModel.SyncDeprecationBannerViewModel
					.ObservableForPropertyValue(vm => vm.BannerTreatment)
					.DistinctUntilChanged()
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(treatment =>
					{
						_syncDeprecationBanner.ToggleHyperlink(treatment.Equals("T2"));

						_syncDeprecationBanner.HyperLinkButtonClick?
							.Subscribe(delegate
							{
								_viewModel.SyncDeprecationBannerViewModel.OnHyperlinkClicked();
							})
							.WithScope(_syncDeprecationBannerScope);
					})
					.WithScope(_syncDeprecationBannerScope);
			}
			else
			{
				_syncDeprecationBanner?.RemoveFromSuperview();
				_syncDeprecationBanner?.Dispose();
				_syncDeprecationBanner = null;
				_syncDeprecationConstraints = null;

				_syncDeprecationBannerScope?.Dispose();
				_syncDeprecationBannerScope = null;
			}
		}

		/// <summary>
		/// A fixed 63-point height, and the banner's bottom sets the header's bottom. The migration
		/// banner, by contrast, uses a minimum height and an upper bound.
		/// </summary>
		private void SetSyncDeprecationBannerConstraints()
		{
			_syncDeprecationConstraints = new[]
			{
				_syncDeprecationBanner.Below(_headerContainer),
				_syncDeprecationBanner.WithHeight(63f),
				_syncDeprecationBanner.SameBottomAs(_header),
				_syncDeprecationBanner.SameLeadingAs(_header),
				_syncDeprecationBanner.SameTrailingAs(_header)
			};

			AddConstraints(_syncDeprecationConstraints);
		}

		/// <summary>
		/// Ignored entirely in the new layout. It follows the same rule as the deprecation banner:
		/// it does nothing if an LSE banner or this banner already exists. Seen metrics are
		/// recorded every time the banner is created, not every time this is called.
		/// </summary>
		public void SetSyncToBackupMigrationBannerVisibility(bool visible)
		{
			if (_viewModel.EnableCXUploadSimplification)
			{
				return;
			}

			if (visible)
			{
				// Don't show a secondary banner if a primary banner is already displayed.
				if (_lseBanner != null
					|| _syncToBackupMigrationBanner != null)
				{
					return;
				}

				_syncToBackupMigrationBanner = new SyncToBackupMigrationBannerView(_viewModel.SyncToBackupMigrationBannerViewModel);
				_header.AddSubview(_syncToBackupMigrationBanner);

				AddConstraints(new[]
				{
					_syncToBackupMigrationBanner.Below(_headerContainer),
					_syncToBackupMigrationBanner.WithHeight(63f).OrGreaterThan(),
					_syncToBackupMigrationBanner.SameBottomAs(_header).OrLessThan(),
					_syncToBackupMigrationBanner.SameLeadingAs(_header),
					_syncToBackupMigrationBanner.SameTrailingAs(_header)
				});


				_syncToBackupMigrationBannerScope = new CompositeDisposable();

				_syncToBackupMigrationBanner.OnLearnMoreLinkClicked
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(_ =>
					{
						_viewModel.SyncToBackupMigrationBannerViewModel.OnLearnMoreLinkClicked();
					})
					.WithScope(_syncToBackupMigrationBannerScope);

				_syncToBackupMigrationBanner.OnOpenDialogClicked
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(_ =>
					{
						_viewModel.SyncToBackupMigrationBannerViewModel.OpenDialogCommand();
					})
					.WithScope(_syncToBackupMigrationBannerScope);

				_viewModel.SyncToBackupMigrationBannerViewModel.RecordSeenMetrics();
			}
			else
			{
				_syncToBackupMigrationBanner?.RemoveFromSuperview();
				_syncToBackupMigrationBanner?.Dispose();
				_syncToBackupMigrationBanner = null;

				_syncToBackupMigrationBannerScope?.Dispose();
				_syncToBackupMigrationBannerScope = null;
			}
		}

		/// <summary>
		/// Called before any LSE banner is shown, because the LSE banner takes priority over both
		/// secondary banners.
		/// </summary>
		private void RemoveSecondaryBanners()
		{
			SetSyncDeprecationBannerVisibility(false);
			SetSyncToBackupMigrationBannerVisibility(false);
		}

		/// <summary>
		/// The older layout's footer is 80 points tall across the full width, with a 1-point
		/// divider at its top. The same FooterView class as the new layout is placed inside it, so
		/// the footer forwarding methods work in both layouts. The footer view is inset 16 points
		/// (BorderRadius) on the leading side and 8 on the trailing side.
		/// </summary>
		private void CreateFooterSimplificationView()
		{
			_footerView = new NSView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_footerView",
				WantsLayer = true
			};
			_dividerFooterTop = new NSBox
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_dividerFooterTop",
				BoxType = NSBoxType.NSBoxCustom,
				TitlePosition = NSTitlePosition.NoTitle,
				BorderType = NSBorderType.NoBorder,
				FillColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4)
			};

			_footerView.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.Background));

			_footerSimplificationView = new FooterView(_viewModel);

			_footerView.AddSubview(_dividerFooterTop);
			_footerView.AddSubview(_footerSimplificationView);

			AddSubview(_footerView);

			AddConstraints(new[]
			{
				_footerView.SameLeadingAs(this),
			    _footerView.SameTrailingAs(this),
				_footerView.SameBottomAs(this),
				_footerView.WithHeight(80f),

				_dividerFooterTop.SameTopAs(_footerView),
				_dividerFooterTop.WithHeight(1),
				_dividerFooterTop.SameLeadingAs(_footerView),
				_dividerFooterTop.SameTrailingAs(_footerView),

				_footerSimplificationView.SameBottomAs(_footerView),
				_footerSimplificationView.SameTopAs(_footerView),
				_footerSimplificationView.SameLeadingAs(_footerView).Plus(BorderRadius),
				_footerSimplificationView.SameTrailingAs(_footerView).Plus(-8)
			});
		}

		/// <summary>
		/// Null throws here rather than inside the footer view.
		/// </summary>
		public void SetFileRemainingFilesText(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException(nameof(text));
			}
			_footerSimplificationView.SetFileRemainingFilesText(text);
		}

		public void SetUploadsViewHidden(bool hidden)
		{
			_footerSimplificationView.SetUploadsViewHidden(hidden);
		}

		public void SetUploadsViewTimeRemainingText(string time)
		{
			if (time == null)
			{
				throw new ArgumentNullException(nameof(time));
			}
			_footerSimplificationView.SetUploadsViewTimeRemainingText(time);
		}

		/// <summary>
		/// Only top, trailing and bottom are set here; the leading edge comes from
		/// CreateNavigationMenuView, where the divider's trailing edge is tied to this view's
		/// leading edge. Unlike the new layout, no initial screen is selected here.
		/// </summary>
		private void CreateDriveScreenView()
		{
			_driveScreenView = new DriveScreenView(_viewModel);
			AddSubview(_driveScreenView);

			AddConstraints(new[]
			{
				NSLayoutConstraint.Create(
					_driveScreenView,
					NSLayoutAttribute.Top,
					NSLayoutRelation.Equal,
					_header,
					NSLayoutAttribute.Bottom,
					1,
					0),
				NSLayoutConstraint.Create(
					_driveScreenView,
					NSLayoutAttribute.Trailing,
					NSLayoutRelation.Equal,
					this,
					NSLayoutAttribute.Trailing,
					1,
					0),
				NSLayoutConstraint.Create(
					_driveScreenView,
					NSLayoutAttribute.Bottom,
					NSLayoutRelation.Equal,
					_footerView,
					NSLayoutAttribute.Top,
					1,
					0)
			});
		}

		/// <summary>
		/// The navigation menu runs from this view's leading edge to a 1-point divider, and the
		/// divider meets the drive screen's leading edge. All three span from the header's bottom
		/// to the footer's top.
		/// </summary>
		private void CreateNavigationMenuView()
		{
			_navMenuViewController = new NavMenuViewController(_viewModel.NavMenuViewModel);
			_navMenuView = _navMenuViewController.View;
			_dividerNavRight = new NSBox
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_dividerNavRight",
				BoxType = NSBoxType.NSBoxCustom,
				TitlePosition = NSTitlePosition.NoTitle,
				BorderType = NSBorderType.NoBorder,
				FillColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4)
			};

			AddSubview(_dividerNavRight);
			AddSubview(_navMenuView);
			AddConstraints(new[]
			{
				NSLayoutConstraint.Create(
					_dividerNavRight,
					NSLayoutAttribute.Top,
					NSLayoutRelation.Equal,
					_header,
					NSLayoutAttribute.Bottom,
					1,
					0),
				NSLayoutConstraint.Create(
					_dividerNavRight,
					NSLayoutAttribute.Width,
					NSLayoutRelation.Equal,
					null,
					NSLayoutAttribute.NoAttribute,
					1,
					1f),
				NSLayoutConstraint.Create(
					_dividerNavRight,
					NSLayoutAttribute.Bottom,
					NSLayoutRelation.Equal,
					_footerView,
					NSLayoutAttribute.Top,
					1,
					0),
				NSLayoutConstraint.Create(
					_dividerNavRight,
					NSLayoutAttribute.Trailing,
					NSLayoutRelation.Equal,
					_driveScreenView,
					NSLayoutAttribute.Leading,
					1,
					0),
				NSLayoutConstraint.Create(
					_navMenuView,
					NSLayoutAttribute.Top,
					NSLayoutRelation.Equal,
					_header,
					NSLayoutAttribute.Bottom,
					1,
					0),
				NSLayoutConstraint.Create(
					_navMenuView,
					NSLayoutAttribute.Leading,
					NSLayoutRelation.Equal,
					this,
					NSLayoutAttribute.Leading,
					1,
					0.0f),
				NSLayoutConstraint.Create(
					_navMenuView,
					NSLayoutAttribute.Trailing,
					NSLayoutRelation.Equal,
					_dividerNavRight,
					NSLayoutAttribute.Leading,
					1,
					0),
				NSLayoutConstraint.Create(
					_navMenuView,
					NSLayoutAttribute.Bottom,
					NSLayoutRelation.Equal,
					_footerView,
					NSLayoutAttribute.Top,
					1,
					0)
			});
		}

		/// <summary>
		/// Does nothing without a toast. It places the toast at a fixed 320 × 64 size, 24 points
		/// from the leading edge, and slides it up over 0.5 seconds so its bottom ends 10 points
		/// above the footer. The completion handler then starts the 5-second auto-close countdown.
		/// </summary>
		private void ShowToastView()
		{
			if (_toastView == null)
			{
				return;
			}

			AddSubview(_toastView);
			AddConstraints(new[]
			{
				NSLayoutConstraint.Create(
					_toastView,
					NSLayoutAttribute.Height,
					NSLayoutRelation.Equal,
					null,
					NSLayoutAttribute.NoAttribute,
					1,
					ToastHeight),
				NSLayoutConstraint.Create(
					_toastView,
					NSLayoutAttribute.Width,
					NSLayoutRelation.Equal,
					null,
					NSLayoutAttribute.NoAttribute,
					1,
					ToastWidth),
				NSLayoutConstraint.Create(
					_toastView,
					NSLayoutAttribute.Leading,
					NSLayoutRelation.Equal,
					this,
					NSLayoutAttribute.Leading,
					1,
					24)
			});

			NSAnimationContext.RunAnimation(context =>
			{
				context.Duration = 0.5;

				WantsLayer = true;
				_toastView.WantsLayer = true;

				_toastView.Layer.AddAnimation(UIExtensions.SlideY(Layer.Frame.Y, Layer.Frame.Y + _footerView.Frame.Height + 10, 0.5), "moveUp");

				AddConstraint(
					NSLayoutConstraint.Create(
						_toastView,
						NSLayoutAttribute.Bottom,
						NSLayoutRelation.Equal,
						_footerView,
						NSLayoutAttribute.Top,
						1,
						-10)
				);
			}, () => CloseToastView(5));
		}

		/// <summary>
		/// Zero closes at once without animation. Any other value replaces the running timer with a
		/// new 1-second repeating one and counts down a captured copy of afterSeconds. So a refresh
		/// during a countdown restarts the full wait. With 5, the ticks leave 4, 3, 2, 1, 0, and
		/// the close runs after about 5 seconds.
		/// </summary>
		private void CloseToastView(int afterSeconds)
		{
			if (afterSeconds == 0)
			{
				CloseToastView(false);
				return;
			}

			_toastTimer?.Stop();
			_toastTimer?.Dispose();
			_toastTimer = new System.Timers.Timer(1000) {AutoReset = true, Enabled = true};

			var timeRemaining = afterSeconds;

			_toastTimer.Elapsed += (sender, e) =>
			{
				--timeRemaining;

				if (timeRemaining <= 0)
				{
					// System.Timers.Timer raises Elapsed on a thread-pool thread, so the animated
					// close is sent to the main thread.
					InvokeOnMainThread(() => { CloseToastView(true); });
					_toastTimer.Stop();
				}
			};
		}

		/// <summary>
		/// Animates only when a toast exists; otherwise it goes straight to DisposeToastView. The
		/// animation slides the toast down by its own height and fades it out, with alpha set to 0
		/// so it stays hidden once the animation ends. DisposeToastView runs as the completion
		/// handler.
		/// </summary>
		private void CloseToastView(bool animate)
		{
			animate = animate && _toastView != null;

			if (!animate)
			{
				DisposeToastView();
				return;
			}

			NSAnimationContext.RunAnimation(context =>
			{
				context.Duration = 0.5;

				WantsLayer = true;
				_toastView.WantsLayer = true;

				_toastView.Layer.AddAnimation(UIExtensions.SlideY(_toastView.Layer.Frame.Y, Layer.Frame.Y - _toastView.Layer.Frame.Height,  0.5), "moveDown");
				_toastView.Layer.AddAnimation(UIExtensions.FadeOut(0.2f), "fadeOut");
				_toastView.AlphaValue = 0;
			}, DisposeToastView);
		}

		/// <summary>
		/// The timer is disposed first so a running countdown stops before the toast it would close
		/// is removed. Every step tolerates null.
		/// </summary>
		private void DisposeToastView()
		{
			_toastTimer?.Dispose();
			_toastTimer = null;
			_toastView?.Layer?.RemoveAllAnimations();
			_toastView?.RemoveFromSuperview();
			_toastView?.Dispose();
			_toastView = null;
		}

		private readonly DriveWindowViewModel _viewModel;
		/// <summary>
		/// The background theme colour, passed through GetNSColor with an extra 178 argument. It
		/// fills the new layout's drag overlay.
		/// </summary>
		private readonly NSColor _dragDropOverlayColor = UIExtensions.GetNSColor(Theme.Colors.Background, 178);
		private CompositeDisposable _cloudPickerScope;
		private FolderPickerViewController _folderPickerViewController;

		/// <summary>
		/// Cached by GetCloudPickerConstraints and cleared in ClosePicker, because it references
		/// one specific picker view.
		/// </summary>
		private NSLayoutConstraint[] _cloudPickerViewConstraints;

		private NSLayoutConstraint[] _dragDropOverlayViewConstraints;
		private NSView _dragDropOverlayView;

		private NSLayoutConstraint[] _dragDropScanningOverlayConstraints;
		private NSView _dragDropScanningOverlayView;

		/// <summary>
		/// The fixed toast size used by ShowToastView.
		/// </summary>
		private const float ToastHeight = 64f;
		private const float ToastWidth = 320f;
		private System.Timers.Timer _toastTimer;
		private ToastView _toastView;

		private NSStackView _header;
		private NSView _headerContainer;
		private NSImageView _logoImageView;
		private FeedbackViewController _feedbackViewController;
		private DriveAccountButton _driveAccountButton;
		private DriveButton _pauseAllButton;
		private DriveButton _resumeAllButton;
		/// <summary>
		/// Fed by the older layout's header buttons with true for pause and false for resume, and
		/// exposed as OnPauseResumeClick.
		/// </summary>
		private Subject<bool> _onPauseResumeClick;

		private NSBox _dividerHeaderBottom;
		/// <summary>
		/// Shared by both LSE banner methods. While it is non-null, both secondary banner setters
		/// refuse to show.
		/// </summary>
		private NSView _lseBanner;
		private SyncDeprecationBannerView _syncDeprecationBanner;
		private NSLayoutConstraint[] _syncDeprecationConstraints;
		private SyncToBackupMigrationBannerView _syncToBackupMigrationBanner;
		private NavMenuView _navMenuView;
		private NavMenuViewController _navMenuViewController;
		private NSBox _dividerNavRight;
		private DriveScreenView _driveScreenView;
		private NSView _footerView;
		private QuotaUsageView _quotaUsageView;
		private NSBox _dividerFooterTop;
		private StorageUsageView _storageUsageView;
		private CompositeDisposable _storageUsageViewScope;
		private UploadsView _uploadsView;
		private DriveButton _footerPauseButton;
		private Subject<Unit> _onFooterPauseResumeClick;
		private CompositeDisposable _syncDeprecationBannerScope;
		private CompositeDisposable _syncToBackupMigrationBannerScope;
		/// <summary>
		/// Combined with LSEBannerHeight, this gives the 104-point header stack used while the LSE
		/// banner is shown.
		/// </summary>
		private const float HeaderHeight = 64f;
		private const float Margins = 8f;
		private const float BorderRadius = 16f;
		private const float FooterHeight = 60f;
		private const float LSEBannerHeight = 40f;

		// Drive Main View New Layout
		private NSStackView _mainStackView;
		private NSStackView _headerStackView;
		private NSStackView _footerStackView;
		private NSStackView _bodyStackView;
		private HeaderView _headerView;
		private FooterView _footerSimplificationView;
		/// <summary>
		/// Always the one active height constraint on _headerStackView; ShowLargeScaleEventBanner
		/// swaps it.
		/// </summary>
		private NSLayoutConstraint _headerHeightConstraint;
	}
}
