/*
 * Supplies an Rx IScheduler whose work runs on the macOS main thread, exposed through
 * MainThreadScheduler. Immediate work runs inline when already on the main thread and is otherwise
 * dispatched to the main queue. Delayed work uses an NSTimer on the main run loop, and absolute
 * due times are converted into one of those two forms.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using CoreFoundation;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services
{
	internal static class Scheduler
	{
		/// <summary>
		/// A single shared instance; the scheduler holds no per-call state beyond what each
		/// Schedule call captures.
		/// </summary>
		private static readonly IScheduler _mainThreadScheduler = new NSRunLoopScheduler();

		internal static IScheduler MainThreadScheduler => _mainThreadScheduler;

		private sealed class NSRunLoopScheduler : IScheduler
		{
			public IDisposable Schedule<TState>([CanBeNull]TState state, Func<IScheduler, TState, IDisposable> action)
			{
				if (action == null)
				{
					throw new ArgumentNullException("action");
				}

				// Assigned later on the main queue. Disposing it before then stops the queued
				// action from running.
				var innerDisp = new SingleAssignmentDisposable();
				if (NSThread.Current == NSThread.MainThread)
				{
					// On the main thread the action runs synchronously and its own disposable is
					// returned directly.
					return action(this, state);
				}

				DispatchQueue.MainQueue.DispatchAsync(() =>
				{
					if (!innerDisp.IsDisposed)
					{
						innerDisp.Disposable = action(this, state);
					}
				});

				return innerDisp;
			}

			public IDisposable Schedule<TState>([CanBeNull]TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				if (action == null)
				{
					throw new ArgumentNullException("action");
				}

				// Starts empty so that disposing before the timer fires has nothing to dispose.
				// Once the action runs, its disposable replaces this captured value.
				var innerDisp = Disposable.Empty;
				var isCancelled = false;
				// The timer is added to the main run loop, so the action fires on the main thread.
				var timer = NSTimer.CreateTimer(dueTime, _ =>
				{
					if (!isCancelled)
					{
						innerDisp = action(this, state);
					}
				});
				// The timer is created unscheduled and added to the main run loop from the main
				// queue, so the countdown starts once that dispatch runs.
				DispatchQueue.MainQueue.DispatchAsync(() => NSRunLoop.Main.AddTimer(timer, NSRunLoopMode.Default));

				// Disposal marks the work as cancelled, stops the timer, and disposes whatever the
				// action returned if it has already run.
				return Disposable.Create(() =>
				{
					isCancelled = true;
					timer.Invalidate();
					innerDisp.Dispose();
				});
			}

			public IDisposable Schedule<TState>([CanBeNull]TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				if (action == null)
				{
					throw new ArgumentNullException("action");
				}

				// A due time now or in the past runs as immediate work. For example, a due time 5
				// s ahead becomes a 5 s relative delay.
				if (dueTime <= Now)
				{
					return Schedule(state, action);
				}

				return Schedule(state, dueTime - Now, action);
			}

			public DateTimeOffset Now => DateTimeOffset.Now;
		}
	}
}
