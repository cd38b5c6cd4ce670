/*
 * Renders one scheduled backup item as a row in the backup list and keeps it in step with the
 * item's transfer state, statistics and status view model. Most methods branch on
 * EnableCXUploadSimplification. When it is true, the row uses a folder icon, a progress
 * information view, a bottom state bar, a hover tooltip, 20-point pause, play and refresh buttons
 * and a custom popup menu. When it is false, the row uses 16-point pause and resume buttons, a
 * percent text field and a native NSMenu. InternalWireEvents subscribes to reactive properties,
 * moves each change onto the main thread and ties every subscription to Scope. The buttons and
 * menu items built by InternalAddSubviews and CreateMenu are the shared fields that those
 * subscriptions later enable, disable or hide.
 */
using System;
using System.Drawing;
using System.Reactive.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.Utilities;

using ReactiveUI;
using Splat;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Infrastructure.State.Workers;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews
{
   /// <summary>
   /// Overrides the BackupItemView hooks for a ScheduledBackupItem. For any other IBackupItem,
   /// InternalWireEvents stops after the base call and CreateMenu builds no menu.
   /// </summary>
   public class ScheduledBackupItemView : BackupItemView
   {
      // Size for play, pause and retry buttons
      readonly static CGSize ButtonSize = new CGSize(20, 20);
      /// <summary>
      /// Static images are resized once and shared by every row instance, so they are not disposed
      /// in Dispose.
      /// </summary>
      readonly static NSImage PauseImage = Images.Assets[ImageType.PauseInline].Resize(ButtonSize);
      readonly static NSImage PlayImage = Images.Assets[ImageType.PlayInline].Resize(ButtonSize);
      readonly static NSImage RefreshImage = Images.Assets[ImageType.RefreshInline].Resize(ButtonSize);

      /// <summary>
      /// 24 by 24 points, matching the width and height constraints given to _folderIcon.
      /// </summary>
      readonly static CGSize FolderSize = new CGSize(24, 24);
      /// <summary>
      /// RefreshViews shows this image when the item's interval option is Immediate, and
      /// ClosedFolder otherwise.
      /// </summary>
      readonly static NSImage ClosedFolderAutoUpdate = Images.Assets[ImageType.ClosedFolderMacAutoUpdate].Resize(FolderSize);
      readonly static NSImage ClosedFolder = Images.Assets[ImageType.ClosedFolderMac].Resize(FolderSize);
      /// <summary>
      /// Used only when the flag is false; otherwise the base _customPopupMenu holds the menu.
      /// </summary>
      NSMenu _menu;
      /// <summary>
      /// Created only when the flag is false, so it stays null in the other mode.
      /// </summary>
      NSTextField _itemUploadProgress;
      SimpleButton _pauseButton;
      SimpleButton _resumeButton;
      SimpleButton _refreshButton;
      /// <summary>
      /// Created lazily when the last-updated text should show, and removed, disposed and reset to
      /// null when it should not.
      /// </summary>
      NSTextField _lastUpdateTimeTextView;

      // CX Simplification views
      StateBottomBarView _stateBar;
      /// <summary>
      /// These views are created only when the flag is true.
      /// </summary>
      ProgressInformationView _progressInformationView;
      NSImageView _folderIcon;
      ScheduledBackupTooltipView _tooltipView;

      // CX Simplification has no pause & resume items
      NSMenuItem _scanAndUploadNowItem;
      /// <summary>
      /// Created by CreateMenu when the flag is false; the subscriptions then flip their Enabled
      /// and Hidden values.
      /// </summary>
      NSMenuItem _pauseItem;
      NSMenuItem _resumeItem;
      NSMenuItem _retryFailedItem;
      NSMenuItem _revealInFinder;

      // CX Simplification MenuItems
      CustomPopupMenuItem _scanAndUploadNowCustomPopupItem;
      /// <summary>
      /// Created by CreateMenu when the flag is true; SetVisibilityOfPauseResumeRefreshButtons and
      /// the error subscription change their Enabled state.
      /// </summary>
      CustomPopupMenuItem _revealInFinderCustomPopupItem;


      public ScheduledBackupItemView()
      {
         AccessibilityElement = true;
         AccessibilityIdentifier = "BackupView_BackupItem_Container";
      }

      /// <summary>
      /// Builds the subviews for the active mode. When the flag is true, it also applies the
      /// constraints itself.
      /// </summary>
      protected override void InternalAddSubviews()
      {
         if(EnableCXUploadSimplification == true)
         {
            // All three buttons use the same 20-point size and fade to 60 percent opacity when
            // disabled.
            _pauseButton = new SimpleButton()
            {
               Image = PauseImage,
               DisabledOpacity = 0.6f,
               Identifier = "BackupView_PauseItem_Button",
               AccessibilityEnabled = true
            };

            _resumeButton = new SimpleButton()
            {
               Image = PlayImage,
               DisabledOpacity = 0.6f,
               Identifier = "BackupView_ResumeItem_Button",
               AccessibilityEnabled = true
            };

            _refreshButton = new SimpleButton()
            {
               Image = RefreshImage,
               DisabledOpacity = 0.6f,
               Identifier = "BackupView_RefreshItem_Button",
               AccessibilityEnabled = true
            };

            // Starts with the auto-update image; RefreshViews swaps it once the interval option is
            // known.
            _folderIcon = new NSImageView()
            {
               Image = ClosedFolderAutoUpdate,
               ImageAlignment = NSImageAlignment.Center,
               TranslatesAutoresizingMaskIntoConstraints = false,
               Identifier = "BackupView_FolderBackup_Icon"
            };

            _progressInformationView = new ProgressInformationView();
            _stateBar = new StateBottomBarView();
            _tooltipView = new ScheduledBackupTooltipView();

            // The hover tooltip has an 8-point pointer aligned with the bottom of the row. Its
            // content comes from _tooltipView, which the subscriptions fill with counts, the
            // auto-upload state and the cloud path.
            TooltipPointerHeight = 8;
            TooltipAlignPointerWithTheBottomOfTheView = true;
            TooltipShowTimeInMs = 1500; // 1.5 secs
            TooltipView = _tooltipView;

            // In this branch the base subviews are added first, so the buttons, progress views,
            // state bar, icon and NameView are added after them.
            base.InternalAddSubviews();

            AddSubview(_pauseButton);
            AddSubview(_resumeButton);
            AddSubview(_refreshButton);
            AddSubview(_progressInformationView);
            AddSubview(_stateBar);
            AddSubview(_folderIcon);
            AddSubview(NameView);

            // Only this branch calls InternalAddConstraints from here.
            InternalAddConstraints();
         }
         else
         {
            // The 24-point gray assets are shrunk to 16 points to match the 16-point constraints
            // in InternalAddConstraints.
            _pauseButton = new SimpleButton()
            {
               Image = Images.Assets[ImageType.PauseGray24].Resize(new CGSize(16, 16)),
               DisabledOpacity = 0.6f,
               Identifier = "BackupView_PauseItem_Button"
            };

            _resumeButton = new SimpleButton()
            {
               Image = Images.Assets[ImageType.ResumeGray24].Resize(new CGSize(16, 16)),
               DisabledOpacity = 0.6f,
               Identifier = "BackupView_ResumeItem_Button"
            };

            // In this branch the buttons are added before the base subviews, which is the reverse
            // of the other branch.
            AddSubview(_pauseButton);
            AddSubview(_resumeButton);

            base.InternalAddSubviews();

            // Shows the formatted upload percentage. Middle truncation keeps both ends of long
            // text visible.
            _itemUploadProgress = new NSTextField()
            {
               TranslatesAutoresizingMaskIntoConstraints = false,
               Identifier = "BackupView_UploadProgress_Text",
               BackgroundColor = NSColor.Clear,
               Bordered = false,
               Editable = false,
               Selectable = false,
               WantsLayer = true,
               Alignment = NSTextAlignment.Left,
               LineBreakMode = NSLineBreakMode.TruncatingMiddle,
               TextColor = UIExtensions.PrimaryTextColor,
               Font = NSFont.SystemFontOfSize(10)
            };

            // A priority of 1 makes this field the first to give up width when the info stack view
            // runs short of room.
            _itemUploadProgress.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);
            BackupItemInfoView.AddView(_itemUploadProgress, NSStackViewGravity.Center);
         }
      }

      /// <summary>
      /// Adds the base constraints first, then the constraints for the active mode's subviews.
      /// </summary>
      protected override void InternalAddConstraints()
      {
         base.InternalAddConstraints();

         if(EnableCXUploadSimplification == true)
         {
            // The pause, resume and refresh buttons get the same frame, 4 points left of the
            // overflow button, so they overlap. SetVisibilityOfPauseResumeRefreshButtons keeps at
            // most one of them visible. NameView's right edge sits 30 points left of the resume
            // button's right edge; with a 20-point button, that leaves a 10-point gap before the
            // button.
            AddConstraints(new[]
            {
               _progressInformationView.SameBottomAs(this).Plus(-6),
               _progressInformationView.SameLeftAs(this).Plus(9),
               _progressInformationView.WithHeight(16),

               _stateBar.SameBottomAs(this),
               _stateBar.SameLeftAs(this).Plus(1),
               _stateBar.WithHeight(5),
               _stateBar.SameRightAs(this),

               _pauseButton.WithHeight(ButtonSize.Height),
               _pauseButton.WithWidth(ButtonSize.Width),
               _pauseButton.CenteredVertically(this),
               _pauseButton.ToTheLeftOf(OverflowMenuButton).Plus(-4),

               _resumeButton.WithHeight(ButtonSize.Height),
               _resumeButton.WithWidth(ButtonSize.Width),
               _resumeButton.CenteredVertically(this),
               _resumeButton.ToTheLeftOf(OverflowMenuButton).Plus(-4),

               _refreshButton.WithHeight(ButtonSize.Height),
               _refreshButton.WithWidth(ButtonSize.Width),
               _refreshButton.CenteredVertically(this),
               _refreshButton.ToTheLeftOf(OverflowMenuButton).Plus(-4),

               _folderIcon.SameLeftAs(this).Plus(8),
               _folderIcon.SameTopAs(this).Plus(6),
               _folderIcon.WithWidth(FolderSize.Width),
               _folderIcon.WithHeight(FolderSize.Height),

               NameView.ToTheRightOf(_folderIcon).Plus(6),
               NameView.SameTopAs(this).Plus(9),
               NameView.SameRightAs(_resumeButton).Plus(-30),
            });
         }
         else
         {
            // Both 16-point buttons end 10 points before the overflow button's leading edge and
            // overlap. The PauseButtonVisible subscription shows exactly one of them.
            AddConstraints(new[]
            {
               NSLayoutConstraint.Create(_pauseButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 16),
               NSLayoutConstraint.Create(_pauseButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 16),
               NSLayoutConstraint.Create(_pauseButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
               NSLayoutConstraint.Create(_pauseButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, OverflowMenuButton, NSLayoutAttribute.Leading, 1, -10),

               NSLayoutConstraint.Create(_resumeButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 16),
               NSLayoutConstraint.Create(_resumeButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 16),
               NSLayoutConstraint.Create(_resumeButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
               NSLayoutConstraint.Create(_resumeButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, OverflowMenuButton, NSLayoutAttribute.Leading, 1, -10)
            });
         }
      }

      /// <summary>
      /// Wires the base events first, then adds subscriptions. It returns early at three points:
      /// when the item is not a ScheduledBackupItem, when its state is not an
      /// IScheduledBackupTransferState, or when its status view model is not a
      /// ScheduledBackupItemStatusViewModel. Each early return skips every later subscription.
      /// </summary>
      protected override void InternalWireEvents(IBackupItem backupItem, IGlobalBackupTransferState globalBackupTransferState)
      {
         base.InternalWireEvents(backupItem, globalBackupTransferState);

         var scheduledBackupItem = backupItem as ScheduledBackupItem;
         if(scheduledBackupItem == null)
         {
            return;
         }

         // Each change of PercentageCompleted updates the progress display on the main thread.
         scheduledBackupItem.State.ObservableForPropertyValue(state => state.PercentageCompleted)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((percentageCompleted) =>
            {
               if(EnableCXUploadSimplification == true)
               {
                  // The paused flag is read from the view model at the time the event arrives. A
                  // hidden pause button is treated as paused.
                  var isPauseButtonHidden = scheduledBackupItem.StatusViewModel.PauseButtonVisible == false;
                  _progressInformationView.UpdatePercentageInformation(percentageCompleted, paused: isPauseButtonHidden);
               }
               else
               {
                  // Fills the percentage into the localized format string, for example 42 for 42
                  // percent uploaded.
                  _itemUploadProgress.StringValue = string.Format(Strings.clouddrive_desktop_percentuploadedformat, percentageCompleted);
               }
            })
            .WithScope(Scope);

         // The button intents and the subscriptions below need the scheduled transfer state and
         // its Stats.
         var tstate = scheduledBackupItem.State as IScheduledBackupTransferState;
         if(tstate == null)
         {
            return;
         }

         // Each click publishes an intent built by the lambda around the captured backupItem.
         _pauseButton.AsObservable().PublishIntent(() => new PauseBackupItemIntent(backupItem)).WithScope(Scope);
         _resumeButton.AsObservable().PublishIntent(() => new ResumeBackupItemIntent(backupItem)).WithScope(Scope);
         
         // Throttle passes on only the last FailedCount after 100 ms without a change, so a burst
         // of failures triggers one UI update.
         tstate.Stats.ObservableForPropertyValue(x => x.FailedCount)
            .Throttle(TimeSpan.FromMilliseconds(100))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((failedCount) =>
            {
               if(EnableCXUploadSimplification == true)
               {
                  _progressInformationView.UpdateErrorInformation(failedCount);
               }
               else
               {
                  // Retry is enabled only when failures exist: a count of 0 disables it and 3
                  // enables it.
                  _retryFailedItem.Enabled = (failedCount > 0);
               }
            })
            .WithScope(Scope);

         // Errors that are not retriable dim the whole row to half opacity and disable pause and
         // resume; retriable errors restore full opacity. The GlobalState subscription also writes
         // Enabled on these buttons, so whichever fires last decides the final value.
         tstate.ObservableForPropertyValue(state => state.Error)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(scheduleError =>
            {
               if(EnableCXUploadSimplification == true)
               {
                  if(!scheduleError.IsRetriable())
                  {
                     AlphaValue = 0.5f;
                     _resumeButton.Enabled = _pauseButton.Enabled = false;
                  }
                  else
                  {
                     AlphaValue = 1;
                     _resumeButton.Enabled = _pauseButton.Enabled = true;
                  }

                  // For CX Simplification MenuItem
                  _revealInFinderCustomPopupItem.Enabled = scheduleError != ScheduleError.LocalFolderNotFound;
               }
               else
               {
                  // Here the pause and resume menu items follow the same enabled state as the
                  // buttons.
                  if(!scheduleError.IsRetriable())
                  {
                     AlphaValue = 0.5f;
                     _resumeButton.Enabled = _pauseButton.Enabled = false;
                     _pauseItem.Enabled = _resumeItem.Enabled = false;
                  }
                  else
                  {
                     AlphaValue = 1;
                     _resumeButton.Enabled = _pauseButton.Enabled = true;
                     _pauseItem.Enabled = _resumeItem.Enabled = true;
                  }

                  // Reveal in Finder is disabled only when the error is LocalFolderNotFound; every
                  // other error leaves it enabled.
                  _revealInFinder.Enabled = scheduleError != ScheduleError.LocalFolderNotFound;
               }
            })
            .WithScope(Scope);

         // Null or empty paths are filtered out. In the simplified mode the path is stored on
         // _stateBar, and the statistics subscription checks it before updating the bar.
         scheduledBackupItem.ObservableForPropertyValue(x => x.Path)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Where(x => !string.IsNullOrEmpty(x))
            .Subscribe((path) =>
            {
               if(EnableCXUploadSimplification == true)
               {
                  _stateBar.Path = path;
               }
               else
               {
                  NameView.ToolTip = path;
               }
            })
            .WithScope(Scope);

         // Pause and resume are enabled only while the aggregated worker state includes the
         // Running flag.
         backupItem.StatusViewModel.WorkersStateMachine.ObservableForPropertyValue(wsm => wsm.GlobalState)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((globalState) =>
            {
               var wasRunning = globalState.HasFlag(AggregatedWorkerState.Running);
               if(EnableCXUploadSimplification == true)
               {
                  // Both buttons get the same value; which one shows is decided separately through
                  // Hidden.
                  _pauseButton.Enabled = _resumeButton.Enabled = wasRunning;
               }
               else
               {
                  _pauseButton.Enabled = _resumeButton.Enabled
                        = _pauseItem.Enabled = _resumeItem.Enabled = wasRunning;
               }
            })
            .WithScope(Scope);

         // Mirrors the view model's ScanAndUploadNowItemEnabled onto whichever scan menu item this
         // mode created.
         backupItem.StatusViewModel.ObservableForPropertyValue(x => x.ScanAndUploadNowItemEnabled)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((enabled)=>
            {
               if(EnableCXUploadSimplification == true)
               {
                  _scanAndUploadNowCustomPopupItem.Enabled = enabled;
               }
               else
               {
                  _scanAndUploadNowItem.Enabled = enabled;
               }
            })
            .WithScope(Scope);

         // Recomputes the paused display and the visibility of the buttons when the pause button's
         // visibility changes.
         backupItem.StatusViewModel.ObservableForPropertyValue(x => x.PauseButtonVisible)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((visible)=>
            {
               if(EnableCXUploadSimplification == true)
               {
                  var isPauseButtonHidden = visible == false;
                  _progressInformationView.UpdatePercentageInformation(backupItem.State.PercentageCompleted, paused: isPauseButtonHidden);

                  // An Immediate interval marks the item as auto-upload, which switches
                  // SetVisibilityOfPauseResumeRefreshButtons to its state-based rules.
                  var isAutoUpload = scheduledBackupItem.Interval.Option == IntervalOption.Immediate;
                  SetVisibilityOfPauseResumeRefreshButtons(isAutoUpload, isPauseButtonHidden, backupItem.State);
               }
               else
               {
                  // Visible true shows pause and hides resume; false does the opposite, for both
                  // the buttons and the menu items.
                  _pauseButton.Hidden = _pauseItem.Hidden = visible == false;
                  _resumeButton.Hidden = _resumeItem.Hidden = visible;
               }
            })
            .WithScope(Scope);

         // The last-updated subscriptions need the scheduled status view model; without it they
         // are skipped.
         var scheduledBackupItemStatusViewModel = scheduledBackupItem.StatusViewModel as ScheduledBackupItemStatusViewModel;
         if(scheduledBackupItemStatusViewModel == null)
         {
            return;
         }

         if(EnableCXUploadSimplification == true)
         {
            // The refresh button publishes the same scan-and-upload intent as the popup menu item.
            _refreshButton.AsObservable().PublishIntent(() => new ScanAndUploadNowScheduleIntent(scheduledBackupItem)).WithScope(Scope);

            // Potential flickering issue, throttle to reduce flickering. Reactive subscription: backup summary of progress UI.
            tstate.ObservableForPropertyValue(x => x.Stats.TotalCount)
               .Merge(tstate.ObservableForPropertyValue(x => x.Stats.CompletedCount))
               .Merge(tstate.ObservableForPropertyValue(x => x.Stats.FailedCount))
               .Merge(tstate.ObservableForPropertyValue(x => x.PercentageCompleted))
               .Merge(tstate.Stats.ObservableForPropertyValue(x => x.FailedCount))
               .Throttle(TimeSpan.FromMilliseconds(200))
               .ObserveOn(RxApp.MainThreadScheduler)
               .Subscribe((_) =>
               {
                  // Skips updates until the Path subscription has copied the current path to
                  // _stateBar, and skips them whenever the two differ.
                  if(_stateBar.Path != scheduledBackupItem.Path)
                  {
                     return;
                  }

                  // The merged stream's values are discarded, so the statistics and path are read
                  // fresh from the item after the 200 ms throttle.
                  var stats = scheduledBackupItem.State.Stats;
                  var path = scheduledBackupItem.Path;

                  // In the case of backup folder deletion, during backing up process suspended.
                  // Users resume the backup upload progress, no file size unpon brokensources, not crash due to this.
                  if(stats.CompletedCount > stats.TotalCount)
                  {
                     return;
                  }

                  // Example: with 7 completed of 5 total, the check above returns, so the bar
                  // keeps its last values.
                  _stateBar.OnFileCountEvent(stats, path);
                  // The bar hides only at exactly 100 percent; 99 keeps it visible.
                  _stateBar.Hidden = scheduledBackupItem.State.PercentageCompleted == 100;
               })
               .WithScope(Scope);

            // Reactive subscription: backup status of progress buttons UI.
            tstate.Stats.ObservableForPropertyValue(x => x.CompletedCount)
               .Merge(tstate.Stats.ObservableForPropertyValue(x => x.InProgressCount))
               .Merge(tstate.Stats.ObservableForPropertyValue(x => x.TotalCount))
               .Merge(tstate.Stats.ObservableForPropertyValue(x => x.FailedCount))
               .Merge(tstate.ObservableForPropertyValue(x => x.PercentageCompleted))
               .Throttle(TimeSpan.FromMilliseconds(200))
               .ObserveOn(RxApp.MainThreadScheduler)
               .Subscribe((_) =>
               {
                  // Any of these five statistics changing recomputes the button visibility from
                  // the current pause state, interval and transfer state.
                  var isPauseButtonHidden = scheduledBackupItem.StatusViewModel.PauseButtonVisible == false;
                  var isAutoUpload = scheduledBackupItem.Interval.Option == IntervalOption.Immediate;
                  SetVisibilityOfPauseResumeRefreshButtons(isAutoUpload, isPauseButtonHidden, scheduledBackupItem.State);

                  // The tooltip shows the completed and total counts, for example 3 of 10 items
                  // uploaded.
                  _tooltipView.SetItemsUploaded(scheduledBackupItem.State.Stats.CompletedCount, scheduledBackupItem.State.Stats.TotalCount);
               })
               .WithScope(Scope);

            // Reactive subscription: backup item folder icon UI.
            scheduledBackupItem.ObservableForPropertyValue(x => x.Interval.Option)
               .Throttle(TimeSpan.FromMilliseconds(100))
               .ObserveOn(RxApp.MainThreadScheduler)
               .Subscribe(intervalOption =>
               {
                  // Changing between Immediate and other intervals swaps the folder icon,
                  // re-evaluates the buttons and updates the tooltip's auto-upload state.
                  RefreshViews(scheduledBackupItem);
                  var isPauseButtonHidden = scheduledBackupItem.StatusViewModel.PauseButtonVisible == false;
                  var isAutoUpload = scheduledBackupItem.Interval.Option == IntervalOption.Immediate;

                  SetVisibilityOfPauseResumeRefreshButtons(isAutoUpload, isPauseButtonHidden, scheduledBackupItem.State);

                  _tooltipView.SetIsAutoUpload(isAutoUpload);
               })
               .WithScope(Scope);

            // Reactive suscription: backup item tooltip destination
            scheduledBackupItem.ObservableForPropertyValue(x => x.DestinationNodeId)
               .Merge(scheduledBackupItem.ObservableForPropertyValue(x => x.Path))
               .ObserveOn(RxApp.MainThreadScheduler)
               .Subscribe( _ =>
               {
                  // The cloud path is set only for a non-empty node id that differs from the one
                  // the tooltip already has, so repeated Path events do not reset it.
                  var destinationNodeId = scheduledBackupItem.DestinationNodeId;
                  if(_tooltipView != null
                     && !string.IsNullOrEmpty(destinationNodeId)
                     && _tooltipView.DestinationNodeId != destinationNodeId)
                  {
                     _tooltipView.SetCloudPath(destinationNodeId);
                  }
               })
               .WithScope(Scope);
         }

         // DistinctUntilChanged passes on only real changes, so the text field is not created or
         // removed twice for the same value.
         scheduledBackupItemStatusViewModel.ObservableForPropertyValue(vm => vm.ShouldShowLastUpdatedText)
            .DistinctUntilChanged()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(ToggleLastUpdatedTextVisibility)
            .WithScope(Scope);

         scheduledBackupItemStatusViewModel.ObservableForPropertyValue(vm => vm.LastUpdatedTextString)
            .DistinctUntilChanged()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(text =>
            {
               // In the simplified mode the progress view shows the text; otherwise it goes to the
               // lazily created field, if that field exists.
               if(EnableCXUploadSimplification == true)
               {
                  _progressInformationView.LastUpdateTimeText = text;
               }
               else if(_lastUpdateTimeTextView != null)
               {
                  _lastUpdateTimeTextView.StringValue = text;
               }
            })
            .WithScope(Scope);
         
         scheduledBackupItemStatusViewModel.ObservableForPropertyValue(vm => vm.LastUpdatedTextTooltip)
            .DistinctUntilChanged()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(text =>
            {
               // The simplified mode has no last-updated tooltip, so this value is ignored there.
               if(EnableCXUploadSimplification == true)
               {
                  return;
               }
               else if(_lastUpdateTimeTextView != null)
               {
                  _lastUpdateTimeTextView.ToolTip = text;
               }
            })
            .WithScope(Scope);
      }

      /// <summary>
      /// Builds the overflow menu for the active mode. It does nothing when no IEventService is
      /// registered with the Splat locator, when the item is not scheduled, or when its state is
      /// not scheduled.
      /// </summary>
      protected override void CreateMenu(IBackupItem backupItem)
      {
         var eventService = Locator.Current.GetService<IEventService>();
         if(eventService == null)
         {
            return;
         }

         var scheduledBackupItem = backupItem as ScheduledBackupItem;
         if(scheduledBackupItem == null)
         {
            return;
         }

         var tstate = scheduledBackupItem.State as IScheduledBackupTransferState;
         if(tstate == null)
         {
            return;
         }

         if(EnableCXUploadSimplification == true)
         {
            // Each call replaces the popup menu and disposes the previous one first.
            _customPopupMenu?.Dispose();
            _customPopupMenu = new CustomPopupMenu(false);
            // Opens the configuration window in edit mode, where the source folder is locked and
            // the destination may change.
            _customPopupMenu.AddItem(new CustomPopupMenuItem(Strings.clouddrive_desktop_uploads_popupmenu_edit_settings, (object sender, NSEvent e) =>
            {
               eventService.Publish(new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams
               {
                  BackupConfigurationMode = BackupConfigurationMode.Edit,
                  BackupItem = scheduledBackupItem,
                  CanChangeSource = false,
                  CanChangeDestination = true
               }));
            })
            { Identifier = "BackupView_EditUploadSettings_MenuItem" });

            _customPopupMenu.AddSeparatorItem();

            _revealInFinderCustomPopupItem = new CustomPopupMenuItem(Strings.clouddrive_desktop_uploads_popupmenu_open_folder, (object sender, NSEvent e) =>
            {
               // The path is read when the item is clicked, so a later path change is honoured.
               eventService.Publish(new ShowFolderIntent(scheduledBackupItem.Path, BusinessMetrics.OverflowMenuClick));
            })
            { Identifier = "BackupView_OpenContainingFolder_MenuItem" };

            _customPopupMenu.AddItem(_revealInFinderCustomPopupItem);

            _customPopupMenu.AddSeparatorItem();

            // Kept in a field so SetVisibilityOfPauseResumeRefreshButtons and the
            // ScanAndUploadNowItemEnabled subscription can toggle it.
            _scanAndUploadNowCustomPopupItem =  new CustomPopupMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_scannowbutton, (object sender, NSEvent e) =>
            {
               eventService.Publish(new ScanAndUploadNowScheduleIntent(scheduledBackupItem));
            })
            { Identifier = "BackupView_ScanAndUploadNow_MenuItem" };

            _customPopupMenu.AddItem(_scanAndUploadNowCustomPopupItem);

            _customPopupMenu.AddItem(new CustomPopupMenuItem(Strings.clouddrive_desktop_uploads_popupmenu_stop_upload, (object sender, NSEvent e) =>
            {
               eventService.Publish(new RemoveBackupItemIntent(scheduledBackupItem));
            })
            { Identifier = "BackupView_StopUpload_MenuItem" });
         }

         else
         {
            // Empties and disposes the current Menu before building a new one.
            Menu?.RemoveAllItems();
            Menu?.Dispose();
            _menu = new NSMenu();

            var editScheduleItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_editbutton, (sender, e) =>
            {
               eventService.Publish(new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams
               {
                  BackupConfigurationMode = BackupConfigurationMode.Edit,
                  BackupItem = scheduledBackupItem,
                  CanChangeSource = false,
                  CanChangeDestination = true
               }));
            })
            {
               Identifier = "BackupView_EditUploadSettings_MenuItem"
            };

            _scanAndUploadNowItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_scannowbutton, (sender, e) =>
            {
               eventService.Publish(new ScanAndUploadNowScheduleIntent(scheduledBackupItem));
            })
            {
               Identifier = "BackupView_ScanAndUploadNow_MenuItem"
            };


            _pauseItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_pauseschedule, (sender, e) =>
            {
               eventService.Publish(new PauseBackupItemIntent(scheduledBackupItem));
            });


            _resumeItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_resumeschedule, (sender, e) =>
            {
               eventService.Publish(new ResumeBackupItemIntent(scheduledBackupItem));
            });


            // Runs ClickAction only when one is assigned; otherwise the item does nothing.
            var viewDetailsItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_viewdetails_button, (sender, e) =>
            {
               if(ClickAction != null)
               {
                  this.ClickAction();
               }
            });


            _revealInFinder = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_revealinfinder, (sender, e) =>
            {
               eventService.Publish(new ShowFolderIntent(scheduledBackupItem.Path, BusinessMetrics.OverflowMenuClick));
            })
            {
               Identifier = "BackupView_OpenContainingFolder_MenuItem"
            };

            _retryFailedItem = new NSMenuItem(Strings.clouddrive_desktop_login_ui_retry_button, (sender, e) =>
            {
               // Retries by ScheduleId rather than by item, unlike the other actions.
               eventService.Publish(new RetryErroredUploadsIntent(backupItem.ScheduleId));
            });


            var removeItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_removebutton, (sender, e) =>
            {
               eventService.Publish(new RemoveBackupItemIntent(scheduledBackupItem));
            })
            {
               Identifier = "BackupView_StopBackup_Button"
            };

            // With automatic enabling off, AppKit keeps the Enabled values that the subscriptions
            // assign instead of validating the items itself.
            _menu.AutoEnablesItems = false;
            _menu.AddItem(editScheduleItem);
            _menu.AddItem(_scanAndUploadNowItem);
            _menu.AddItem(_pauseItem);
            _menu.AddItem(_resumeItem);
            _menu.AddItem(NSMenuItem.SeparatorItem);
            _menu.AddItem(viewDetailsItem);
            _menu.AddItem(_revealInFinder);
            _menu.AddItem(_retryFailedItem);
            _menu.AddItem(NSMenuItem.SeparatorItem);
            _menu.AddItem(removeItem);

            // The new menu becomes the view's Menu; _menu keeps a reference so Dispose can release
            // it.
            Menu = _menu;
         }
      }

      /// <summary>
      /// Sets the summary tooltip only when the flag is false, because only that mode has the
      /// progress text field.
      /// </summary>
      protected override void RefreshSummaryToolTip(string toolTip)
      {
         if(EnableCXUploadSimplification == true)
         {
            return;
         }

         _itemUploadProgress.ToolTip = toolTip; // could be too long to fit in text area so set tooltip too
      }

      /// <summary>
      /// Intentionally empty; worker state reaches this view through the GlobalState subscription
      /// in InternalWireEvents.
      /// </summary>
      protected override void OnWorkerStateChanged(AggregatedWorkerState workerState, IBackupTransferState backupTransferState)
      {

      }

      /// <summary>
      /// Shows the auto-update folder image for Immediate intervals and the plain folder for all
      /// others.
      /// </summary>
      protected void RefreshViews(IBackupItem backupItem)
      {
         var isAutoUpload = (backupItem as ScheduledBackupItem).Interval.Option == IntervalOption.Immediate;

         _folderIcon.Image = isAutoUpload ? ClosedFolderAutoUpdate : ClosedFolder;
      }

      /// <summary>
      /// Shows at most one of pause, resume and refresh. Auto-upload items follow the aggregated
      /// transfer state; other items follow the file counts. In both cases the scan-and-upload
      /// popup item is enabled exactly when refresh is visible.
      /// </summary>
      protected void SetVisibilityOfPauseResumeRefreshButtons(bool isAutoUpload, bool backUpPaused, IBackupTransferState transferState)
      {
         var state = transferState.State;

         if(isAutoUpload == true)
         {
            switch(state)
            {
               // A finished upload shows no button.
               case AggregatedTransferState.Completed:
                  _refreshButton.Hidden = _pauseButton.Hidden = _resumeButton.Hidden = true;
                  break;

               // While uploading, the paused flag picks resume over pause.
               case AggregatedTransferState.InProgress:
                  _pauseButton.Hidden = backUpPaused;
                  _resumeButton.Hidden = !backUpPaused;
                  _refreshButton.Hidden = true;
                  break;

               // Finished with failures: only refresh is shown, offering a rescan.
               case AggregatedTransferState.CompletedWithFailures:
                  _pauseButton.Hidden = _resumeButton.Hidden = true;
                  _refreshButton.Hidden = false;
                  break;

               // Any other state hides all three buttons.
               default:
                  _refreshButton.Hidden = _pauseButton.Hidden = _resumeButton.Hidden = true;
                  break;
            }

            _scanAndUploadNowCustomPopupItem.Enabled = !_refreshButton.Hidden;

            return;
         }
         else
         {
            // Examples: 10 of 10 completed hides all buttons; 2 in progress shows pause or resume;
            // 5 completed, 2 failed and none in progress shows refresh; 0 of 4 with none in
            // progress also shows refresh.
            var stats = transferState.Stats;

            if(stats.CompletedCount == stats.TotalCount)
            {
               _refreshButton.Hidden = _pauseButton.Hidden = _resumeButton.Hidden = true;
            }
            else if(stats.InProgressCount > 0)
            {
               _pauseButton.Hidden = backUpPaused;
               _resumeButton.Hidden = !backUpPaused;
               _refreshButton.Hidden = true;
            }
            else if(stats.CompletedCount > 0 && stats.InProgressCount == 0 && stats.FailedCount > 0)
            {
               _pauseButton.Hidden = _resumeButton.Hidden = true;
               _refreshButton.Hidden = false;
            }
            else if(stats.InProgressCount == 0)
            {
               _pauseButton.Hidden = _resumeButton.Hidden = true;
               _refreshButton.Hidden = false;
            }
            else
            {
               _refreshButton.Hidden = _pauseButton.Hidden = _resumeButton.Hidden = true;
            }

            _scanAndUploadNowCustomPopupItem.Enabled = !_refreshButton.Hidden;
         }
      }

      /// <summary>
      /// When disposing is true, releases the menu, items and views this class created. In both
      /// cases the fields are cleared before the base cleanup runs.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if(disposing == true)
         {
            _menu?.RemoveAllItems();
            _menu?.Dispose();
            _scanAndUploadNowItem?.Dispose();
            _pauseItem?.Dispose();
            _resumeItem?.Dispose();

            _itemUploadProgress?.Dispose();
            _pauseButton?.Dispose();
            _resumeButton?.Dispose();
            _refreshButton?.Dispose();
            _lastUpdateTimeTextView?.Dispose();

            _stateBar?.Dispose();
            _progressInformationView?.Dispose();
            _folderIcon?.Dispose();
            _tooltipView?.Dispose();
         }

         // Clearing the fields means later null-conditional calls in this class skip these
         // objects.
         _menu = null;
         _itemUploadProgress = null;
         _pauseButton = null;
         _resumeButton = null;

         _scanAndUploadNowItem = null;
         _pauseItem = null;
         _resumeItem = null;

         _refreshButton = null;
         _lastUpdateTimeTextView = null;

         _stateBar = null;
         _progressInformationView = null;
         _folderIcon = null;
         _tooltipView = null;

         base.Dispose(disposing);
      }

      /// <summary>
      /// In the simplified mode this only toggles the progress view's section. Otherwise the text
      /// field is created the first time it should show and destroyed when it should hide, so
      /// showing it again creates a new field.
      /// </summary>
      private void ToggleLastUpdatedTextVisibility(bool shouldShow)
      {
         if(EnableCXUploadSimplification == true)
         {
            _progressInformationView.ToggleLastUpdatedInformation(shouldShow: shouldShow);
            return;
         }

         // A repeated true leaves an existing field in place instead of adding a second one.
         if(shouldShow == true && _lastUpdateTimeTextView == null)
         {
            _lastUpdateTimeTextView = new NSTextField()
            {
               TranslatesAutoresizingMaskIntoConstraints = false,
               Identifier = "BackupView_LastUpdateTime_Text",
               BackgroundColor = NSColor.Clear,
               Bordered = false,
               Editable = false,
               Selectable = false,
               WantsLayer = true,
               Alignment = NSTextAlignment.Left,
               TextColor = UIExtensions.PrimaryTextColor,
               Font = NSFont.SystemFontOfSize(10)
            };

            BackupItemInfoView.AddView(_lastUpdateTimeTextView, NSStackViewGravity.Center);
         }
         else if(shouldShow == false)
         {
            // Removes the field from the stack view, disposes it and resets the field so the next
            // true creates a new one.
            _lastUpdateTimeTextView?.RemoveFromSuperview();
            _lastUpdateTimeTextView?.Dispose();
            _lastUpdateTimeTextView = null;
         }
      }
   }
}
