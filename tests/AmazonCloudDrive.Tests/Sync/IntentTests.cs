/*
 * Runs inside the app's own container, started against the local server fixture and shared by the
 * AppContainer collection. Each test resolves the app's services, publishes an intent or event on
 * the shared IEventService, and polls with WaitUntil until the handlers' effect shows in the
 * upload or download database, the schedules, a window or a notification center. Test files go
 * into fresh folders under HOME, and schedules a test creates are deleted in finally so later
 * tests do not see them. SatisfiedOnFirstEvent and Recorder<T> are helpers available to tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Resources;
using System.Collections.Concurrent;
using System.Reflection;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Events.Notifications;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.BackupErrorWindow;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Intents;
using AmazonCloudDrive.Tests.Cloud;
using AmazonCloudDrive.Tests.UI;
using Foundation;
using Xunit;
using static AmazonCloudDrive.Tests.UI.AppUi;

namespace AmazonCloudDrive.Tests.Sync
{
    /// <summary>
    /// A conditional handler of the app's kind: it takes the first AppUiReadyEvent, then is satisfied.
    /// </summary>
    public sealed class SatisfiedOnFirstEvent : ConditionalCloudDriveEventHandler<AppUiReadyEvent>
    {
        /// <summary>
        /// Read by the test after publishing twice, to show only the first event was handled.
        /// </summary>
        public int Count;

        public SatisfiedOnFirstEvent(ICustomerSettings customerSettings) : base(customerSettings)
        {
        }

        /// <summary>
        /// The satisfied state is kept in the customer settings under this key.
        /// </summary>
        protected override ConditionalEventHandlerKey Key => ConditionalEventHandlerKey.OversaturatedUploadQueueEventHandler;

        protected override void OnNextCore(AppUiReadyEvent value)
        {
            Interlocked.Increment(ref Count);
            // Counted before Satisfy, so the event that satisfies the handler is itself handled.
            Satisfy();
        }
    }

    /// <summary>
    /// An interface stand-in that writes down each call ("Name(arg, ...)") and answers as Fake does.
    /// </summary>
    public class Recorder<T> : Fake<T> where T : class
    {
        /// <summary>
        /// ConcurrentQueue because calls can arrive from scheduler threads while a test reads the
        /// queue.
        /// </summary>
        public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<object[]> Arguments = new ConcurrentQueue<object[]>();

        /// <summary>
        /// DispatchProxy builds an object implementing T whose class is Recorder&lt;T&gt;; the cast
        /// through object gets it back as that class.
        /// </summary>
        public new static Recorder<T> Create() => (Recorder<T>)(object)DispatchProxy.Create<T, Recorder<T>>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // Written down once answered, so a test that saw the call may change the next answer.
            var answer = base.Invoke(method, args);
            Arguments.Enqueue(args);
            // A call with no arguments is written as "Name()" even when args is null.
            Calls.Enqueue($"{method.Name}({string.Join(",", args ?? Array.Empty<object>())})");
            return answer;
        }

        /// <summary>Waits for a call that starts with the text given.</summary>
        public void WaitFor(string call)
        {
            // Ordinal prefix match, polled for up to five seconds; on failure the message lists
            // every call seen so far.
            Assert.True(SpinWait.SpinUntil(() => Calls.Any(c => c.StartsWith(call, StringComparison.Ordinal)), TimeSpan.FromSeconds(5)), $"{call} not in [{string.Join("; ", Calls)}]");
        }
    }

    /// <summary>
    /// What the intents published on the app's bus do, through the handlers its EventHandlerWorker
    /// subscribes in the app's own container.
    /// </summary>
    [Collection(AppContainer.Collection)]
    public class IntentTests
    {
        /// <summary>
        /// The constructor blocks until the app has started, since xUnit constructors cannot be
        /// awaited.
        /// </summary>
        public IntentTests(LocalServerFixture server) => StartAsync(server).GetAwaiter().GetResult();

        private static IEventService Bus => Resolve<IEventService>();

        private static string NewFile()
        {
            // Each file gets its own folder named from the first eight hex digits of a new Guid,
            // so paths never repeat between tests.
            var folder = Directory.CreateDirectory(Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), "i-" + Guid.NewGuid().ToString("N")[..8])).FullName;
            var file = Path.Combine(folder, "photo.jpg");
            // Seven bytes, matching the Size of 7 in the records built from these files.
            File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
            return file;
        }

        private static UploadRecord Upload(string scheduleId, TransferStatus status, TransferError error = TransferError.None, RetryReason reason = RetryReason.None)
        {
            var record = new UploadRecord { Path = NewFile(), Size = 7, TargetType = TargetType.File, ScheduleId = scheduleId, Status = status, ErrorCode = error, RetryReason = reason };
            Resolve<IManualUploadDatabase>().SaveUploadRecord(record);
            return record;
        }

        /// <summary>
        /// Single fails if the path is missing or appears more than once; each record's path is
        /// unique because NewFile makes a new folder.
        /// </summary>
        private static TransferStatus StatusOf(UploadRecord record) =>
            Resolve<IManualUploadDatabase>().GetAll().Single(r => r.Path == record.Path).Status;

        [Fact]
        public void EveryIntentHasAHandlerTheWorkerSubscribes()
        {
            // Each handler's base type is generic over the event it handles, so its first type
            // argument is that event type.
            var handled = Resolve<IReadOnlyCollection<ICloudDriveEventHandler>>()
                .Select(h => h.GetType().BaseType)
                .Where(t => t.IsGenericType)
                .Select(t => t.GetGenericArguments()[0])
                .ToList();
            var intents = typeof(App).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(UserIntentEvent).IsAssignableFrom(t));

            // Lists any intent handled by no handler or by more than one; empty means each
            // concrete intent has exactly one.
            Assert.Empty(intents.Where(i => handled.Count(h => h == i) != 1).Select(i => i.Name));
        }

        [Fact]
        public void RetryIntentsRequeueTheErroredUploadsOfABackupAndOfTheOneTimeUploads()
        {
            // A schedule id no other test uses, so only this record belongs to that backup.
            var backup = Upload("schedule-" + Guid.NewGuid().ToString("N"), TransferStatus.Errored);
            var oneTime = Upload(OneTimeBackupItemsViewModel.OneTimeScheduleId, TransferStatus.Errored);

            // One intent names the backup's schedule; the next carries no schedule, and the
            // one-time upload is the one expected to change with it.
            Bus.Publish(new RetryErroredUploadsIntent(backup.ScheduleId));
            Bus.Publish(new RetryErroredUploadsIntent());

            WaitUntil(() => StatusOf(backup) != TransferStatus.Errored && StatusOf(oneTime) != TransferStatus.Errored, 20);
        }

        [Fact]
        public void ClearIntentsClearTheHistoryOnlyOnceTheCustomerConfirms()
        {
            var done = Upload(OneTimeBackupItemsViewModel.OneTimeScheduleId, TransferStatus.Completed);
            var downloaded = new DownloadRecord { NodeId = Guid.NewGuid().ToString("N"), Path = NewFile(), Size = 7, Status = TransferStatus.Completed };
            Assert.True(Resolve<IManualDownloadDatabase>().AddDownloadRecord(downloaded));
            bool Uploaded() => Resolve<IManualUploadDatabase>().GetAll().Any(r => r.Path == done.Path);

            Bus.Publish(new ClearCompletedUploadsIntent());
            // Answering with the cancel button dismisses the confirmation, so after a short wait
            // the completed upload must still be there.
            User.Answer(Strings.clouddrive_desktop_cancel);
            Thread.Sleep(200);
            Assert.True(Uploaded());

            Bus.Publish(new ClearCompletedUploadsIntent());
            // Answering with the clear button confirms, and the completed upload is removed.
            User.Answer(Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle);
            WaitUntil(() => !Uploaded());
            Bus.Publish(new ClearProcessedDownloadsIntent());
            User.Answer(1000);
            WaitUntil(() => Resolve<IManualDownloadDatabase>().GetAll().All(r => r.Path != downloaded.Path));
        }

        [Fact]
        public void ResumeAllUnpausesTheSchedulesAndForcesAQuickScanOfEach()
        {
            var schedules = Resolve<ISchedulesManager>();
            var record = new ScheduleRecord { LocalPath = Path.GetDirectoryName(NewFile()), Interval = "* 0/5 * * * * *", IsPaused = true };
            Assert.True(schedules.SaveScheduleRecord(record));
            var queued = new ConcurrentQueue<BackupScanRequest>();
            // Subscribed before publishing, so a scan request queued right after the intent is not
            // missed.
            using var _ = Bus.OfType<ScheduleBackupRequestQueueEvent>().Subscribe(e => queued.Enqueue(e.ScanRequest));
            try
            {
                Bus.Publish(new ResumeAllBackupsIntent());

                WaitUntil(() => !schedules.GetScheduleRecordByPath(record.LocalPath).IsPaused);
                WaitUntil(() => queued.Any(r => r.Record.LocalPath == record.LocalPath && r.ForceScan && r.BackupScanType == BackupScanType.QuickScan));
            }
            finally
            {
                // Cleanup reads the record back by path, since the saved record carries the id the
                // database uses.
                schedules.DeleteScheduleRecord(schedules.GetScheduleRecordByPath(record.LocalPath));
            }
        }

        [Fact]
        public void NameConflictsOfABackupWithARuleAreResolvedByItInTheUploads()
        {
            var schedules = Resolve<ISchedulesManager>();
            // Paused so the schedule does not start a backup on its own while the test runs.
            var record = new ScheduleRecord { LocalPath = Path.GetDirectoryName(NewFile()), Interval = "* 0/5 * * * * *", ConflictResolution = ConflictResolution.SaveAsNew, IsPaused = true };
            Assert.True(schedules.SaveScheduleRecord(record));
            var id = schedules.GetScheduleRecordByPath(record.LocalPath).ScheduleId;
            try
            {
                // An errored upload whose error is a file conflict, which the schedule's SaveAsNew
                // setting is expected to resolve.
                var conflict = Upload(id, TransferStatus.Errored, TransferError.FileConflict, RetryReason.Error);

                Bus.Publish(new ResolveScheduleNameConflictsEvent(id, 1));

                WaitUntil(() => StatusOf(conflict) != TransferStatus.Errored);
            }
            finally
            {
                schedules.DeleteScheduleRecord(schedules.GetScheduleRecordById(id));
            }
        }

        [Fact]
        public void ShowBackupErrorsOpensTheErrorWindowOfThatBackup()
        {
            var errors = Resolve<IBackupErrorWindowService>();

            Bus.Publish(new ShowBackupErrorWindowIntent(OneTimeBackupItemsViewModel.OneTimeScheduleId));

            WaitUntil(() => errors.IsOpen);
            // Closed on the main thread, where the window lives.
            OnMain(errors.Close);
        }

        [Fact]
        public void PopupCenterKeepsOneQuotaNoticeTellsTheBusItIsUnreadAndElapsesIt()
        {
            var center = Resolve<IPopupNotificationCenter>();
            var unread = 0;
            using var subscription = Bus.OfType<PopupNotificationUnreadEvent>().Subscribe(_ => Interlocked.Increment(ref unread));

            center.Publish(NotificationFactory.Create(NotificationType.NearQuota, isNew: true));
            // The same notice type published twice leaves one entry in the center.
            center.Publish(NotificationFactory.Create(NotificationType.NearQuota, isNew: true));

            Assert.Single(center.Notifications, n => n.Type == NotificationType.NearQuota);
            WaitUntil(() => unread >= 1);
            // ElapseTypes removes every notice of the given type.
            center.ElapseTypes(NotificationType.NearQuota);
            Assert.DoesNotContain(center.Notifications, n => n.Type == NotificationType.NearQuota);
        }

        [Fact]
        public void ToastIsShownOnceByItsDedupeIdAndItsActionRunsWhenClicked()
        {
            var toasts = Resolve<IToastNotificationService>();
            var toast = new AppStatusNotification { Title = "Backup", Message = Guid.NewGuid().ToString(), ActionButtonText = "Open", DedupeId = Guid.NewGuid().ToString() };
            var clicked = 0;
            toast.OnActionClicked.Subscribe(_ => clicked++);

            Assert.True(toasts.Publish(toast));
            // A second publish with the same DedupeId is refused and shows nothing new.
            Assert.False(toasts.Publish(toast));
            var center = NSUserNotificationCenter.DefaultUserNotificationCenter;
            // The delivered notification is picked by its message, a new Guid, so it cannot match
            // one from another test.
            var shown = center.DeliveredNotifications.Single(n => n.InformativeText == toast.Message);
            Assert.True(shown.Presented);
            Assert.Equal("Open", shown.ActionButtonTitle);
            center.Activate(shown, NSUserNotificationActivationType.ActionButtonClicked);

            Assert.Equal(1, clicked);
            // After the action has run, the same DedupeId is accepted again.
            Assert.True(toasts.Publish(toast));
        }

        [Fact]
        public void ConditionalHandlerIsSubscribedUntilSatisfiedAndStaysSatisfiedAcrossRestarts()
        {
            // A fresh settings file per run, so no satisfied state from earlier runs is present.
            var file = Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), "conditional-" + Guid.NewGuid().ToString("N") + ".json");
            var handler = new SatisfiedOnFirstEvent(new CustomerSettings(new SettingsDatabase(file), Resolve<IAppSettings>()));
            // Subscribed directly to the bus rather than through the worker.
            handler.Subscribe(Bus);

            Bus.Publish(new AppUiReadyEvent());
            WaitUntil(() => handler.IsSatisfied());
            Bus.Publish(new AppUiReadyEvent());
            // Gives the second event time to arrive; it must not raise the count.
            Thread.Sleep(200);

            Assert.Equal(1, handler.Count);
            // The key is kept in the customer's settings file: a new run finds it satisfied.
            Assert.True(new SatisfiedOnFirstEvent(new CustomerSettings(new SettingsDatabase(file), Resolve<IAppSettings>())).IsSatisfied());
        }

        [Fact]
        public void NearQuotaTriggerRepeatsAfterItsIntervalAndStopsAtItsFinalDate()
        {
            var start = DateTimeOffset.Now;
            var clock = Fake<IClock>.Create(f => f.Values["Now"] = start);
            var settings = new CustomerSettings(new SettingsDatabase(Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), "trigger-" + Guid.NewGuid().ToString("N") + ".json")), Resolve<IAppSettings>());
            // Both keys and both day counts come from NearQuotaEventHandler, so the test follows
            // its real intervals.
            var trigger = new PersistedRepeatableTriggerState(settings, ConditionalEventHandlerKey.NearQuotaEventHandler,
                ConditionalEventHandlerKey.NearQuotaEventHandlerEnd, NearQuotaEventHandler.DaysUntilNextDisplay, NearQuotaEventHandler.DaysUntilFinalAttempt, clock);
            Assert.True(trigger.CanRepeat());

            // Each success starts a new interval from the clock's current time.
            trigger.TriggerSucceeded();
            Fake<IClock>.Of(clock).Values["Now"] = start.AddDays(29);
            // 29 days after a success the trigger may not repeat yet; at 31 days it may, so the
            // interval falls between those two.
            Assert.False(trigger.CanRepeat());
            Fake<IClock>.Of(clock).Values["Now"] = start.AddDays(31);
            Assert.True(trigger.CanRepeat());
            trigger.TriggerSucceeded();
            // By day 90 the final date has passed, so the trigger may not repeat even after a
            // later success.
            Fake<IClock>.Of(clock).Values["Now"] = start.AddDays(90);
            Assert.False(trigger.CanRepeat());
        }
    }
}
