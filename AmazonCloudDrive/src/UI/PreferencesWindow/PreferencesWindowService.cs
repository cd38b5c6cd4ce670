/*
 * Shows one lazily built preferences window and cleans up its close observer when it closes.
 * InternalShow creates the view model from the late-bound factory, then the view controller and a
 * fixed-size window, and stores the will-close observer token in a field. OnWindowCloseHandler
 * removes that observer before passing control to the base handler. BeginSheet makes sure the
 * window exists before attaching a sheet to it.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Resources;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using Serilog.Events;
using NullGuard;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
	public class PreferencesWindowService : WindowServiceBase<PreferencesViewModel>, IPreferencesWindowService, IPreferenceWindowController
	{
		readonly LateBound<PreferencesViewModel> _preferencesViewModel;
		NSObject _windowCloseToken;

		public PreferencesWindowService(IEventService eventService, IDialogService dialogService, LateBound<PreferencesViewModel> preferencesViewModel) : base(dialogService, eventService)
		{
			_preferencesViewModel = preferencesViewModel;
		}

		protected override string EventTag => "Preferences";

		public void BeginSheet(NSWindow window)
		{
			// If the window is not open, it is shown first, because the BeginSheet call below
			// dereferences WindowController.Window.
			if (!IsOpen)
			{
				InvokeOnMainThread(InternalShow);
			}

			WindowController.Window.BeginSheet(window, nint => { });
		}

		public PreferencesViewModel PreferencesViewModel => ViewModel;

		protected override void InternalShow()
		{
			// A new window is built only when all three are null. Otherwise the existing window is
			// reused and just brought forward.
			if (WindowController == null && ViewController == null && ViewModel == null)
			{
				ViewModel = _preferencesViewModel.Invoke();
				ViewController = new PreferencesViewController(ViewModel);

				WindowController = new NSWindowController
				{
					Window = new NSWindow
					{
						Title = Strings.clouddrive_desktop_preferences_window_title,
						ContentView = ViewController.View,
						StyleMask = NSWindowStyle.Closable | NSWindowStyle.Titled,
						BackgroundColor = UIExtensions.ActiveThemeMode == ThemeMode.Light ? UIExtensions.BackgroundColor : UIExtensions.GetNSColor(Theme.Colors.Secondary3, 255)
					}
				};

				WindowController.Window.SetFrame(new CGRect(0, 0, 700, 600), true);
				WindowController.Window.Center();

				// The observer is scoped to this one window, so other windows closing never reach
				// the handler.
				_windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);
			}

			App.AddHealthMetric(HealthMetrics.WindowOpened.Preferences, 1, null, LogEventLevel.Information);

			// Ordering front and making the window key are queued on the main queue, so they run
			// after this call returns.
			DispatchQueue.MainQueue.DispatchAsync(() =>
			{
				WindowController.Window.OrderFrontRegardless();
				WindowController.Window.MakeKeyWindow();
			});
		}

		protected override void InternalClose()
		{
			WindowController?.Close();
		}

		protected override void OnWindowCloseHandler(NSNotification notification)
		{
			notification?.Dispose();
			// Removes the observer registered in InternalShow. A window built later registers its
			// own fresh token.
			NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
			base.OnWindowCloseHandler(notification);
		}
	}
}
