using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Config;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Events.Notifications;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.BackupErrorWindow;
using AmazonCloudDrive.Tests.UI;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Foundation;
using Xunit;

namespace AmazonCloudDrive.Tests.Sync
{
    /// <summary>
    /// The app's container as App builds it (every Config module), the signed-in customer's
    /// settings on a file of the test's own (the app registers them after sign-in), recorders for
    /// the services whose calls are the handlers' effects, and a fake for each interface only
    /// ServicesModule gives (not built yet). The EventHandlerWorker is started from it, as the
    /// startup does, so what is published on the app's bus reaches the handlers it registers.
    /// </summary>
    public sealed class IntentContainer : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "intents-" + Guid.NewGuid().ToString("N"));
        public readonly IContainer Container;
        public readonly IEventService Bus;
        public readonly EventHandlerWorker Worker;
        public readonly Recorder<IManualUploadService> Uploads = Recorder<IManualUploadService>.Create();
        public readonly Recorder<IManualDownloadService> Downloads = Recorder<IManualDownloadService>.Create();
        public readonly Recorder<IFilesSyncDatabase> Sync = Recorder<IFilesSyncDatabase>.Create();
        public readonly Recorder<ISchedulesManager> Schedules = Recorder<ISchedulesManager>.Create();
        public readonly Recorder<IBackupScannerService> Scanner = Recorder<IBackupScannerService>.Create();
        public readonly Recorder<IAppUpdateService> Updater = Recorder<IAppUpdateService>.Create();
        public readonly Recorder<IManualUploadDatabase> UploadHistory = Recorder<IManualUploadDatabase>.Create();
        public readonly Recorder<IManualDownloadDatabase> DownloadHistory = Recorder<IManualDownloadDatabase>.Create();
        // The customer's answer to the dialogs the handlers ask.

        public IntentContainer()
        {
            Directory.CreateDirectory(Folder);
            var appSettings = new AppSettings(new SettingsDatabase(Path.Combine(Folder, "app-settings.json")));

            var builder = new ContainerBuilder();
            builder.RegisterLogger();
            builder.RegisterAssemblyModules(typeof(App).Assembly);
            builder.RegisterInstance(appSettings).As<IAppSettings>();
            builder.Register(_ => new CustomerSettings(new SettingsDatabase(SettingsPath), appSettings)).As<ICustomerSettings>().SingleInstance();
            // ServicesModule registers it by its type.
            builder.RegisterType<ContextMenuHelper>().SingleInstance();
            builder.RegisterInstance((IManualUploadService)(object)Uploads);
            builder.RegisterInstance((IManualDownloadService)(object)Downloads);
            builder.RegisterInstance((IFilesSyncDatabase)(object)Sync);
            builder.RegisterInstance((ISchedulesManager)(object)Schedules);
            builder.RegisterInstance((IBackupScannerService)(object)Scanner);
            builder.RegisterInstance((IAppUpdateService)(object)Updater);
            builder.RegisterInstance((IManualUploadDatabase)(object)UploadHistory);
            builder.RegisterInstance((IManualDownloadDatabase)(object)DownloadHistory);
            builder.RegisterType<DialogService>().As<IDialogService>();
            builder.RegisterType<SatisfiedOnFirstEvent>().As<IConditionalCloudDriveEventHandler>().AsSelf().SingleInstance();
            builder.RegisterSource(new FakeSource());
            Container = builder.Build();
            // App's statics answer from the app's container (App.Init sets it).
            UiContainer.PointAppAt(Container);
            Bus = Container.Resolve<IEventService>();
            Worker = Container.Resolve<EventHandlerWorker>();
            Assert.True(Worker.Start().Result);
        }

        public string SettingsPath => Path.Combine(Folder, "settings.json");

        /// <summary>
        /// Answers an app interface nothing registers (the services of ServicesModule) with a fake.
        /// </summary>
        private sealed class FakeSource : IRegistrationSource
        {
            public bool IsAdapterForIndividualComponents => false;

            public IEnumerable<IComponentRegistration> RegistrationsFor(Service service, Func<Service, IEnumerable<ServiceRegistration>> registrationAccessor)
            {
                var type = (service as IServiceWithType)?.ServiceType;
                var fake = type == null || registrationAccessor(service).Any() || !type.IsInterface || !(type.Namespace ?? "").StartsWith("Amazon", StringComparison.Ordinal)
                    ? null : Fake<ICustomerSettings>.Of(type);
                return fake == null ? Array.Empty<IComponentRegistration>()
                    : new[] { RegistrationBuilder.ForDelegate(type, (_, _) => fake).As(service).CreateRegistration() };
            }
        }

        public void Dispose()
        {
            Worker.Stop().Wait();
            Container.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// A conditional handler of the app's kind: it takes the first AppUiReadyEvent, then is satisfied.
    /// </summary>
    public sealed class SatisfiedOnFirstEvent : ConditionalCloudDriveEventHandler<AppUiReadyEvent>
    {
        public int Count;

        public SatisfiedOnFirstEvent(ICustomerSettings customerSettings) : base(customerSettings)
        {
        }

        protected override ConditionalEventHandlerKey Key => ConditionalEventHandlerKey.OversaturatedUploadQueueEventHandler;

        protected override void OnNextCore(AppUiReadyEvent value)
        {
            Interlocked.Increment(ref Count);
            Satisfy();
        }
    }

    /// <summary>
    /// An interface stand-in that writes down each call ("Name(arg, ...)") and answers as Fake does.
    /// </summary>
    public class Recorder<T> : Fake<T> where T : class
    {
        public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<object[]> Arguments = new ConcurrentQueue<object[]>();

        public new static Recorder<T> Create() => (Recorder<T>)(object)DispatchProxy.Create<T, Recorder<T>>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // Written down once answered, so a test that saw the call may change the next answer.
            var answer = base.Invoke(method, args);
            Arguments.Enqueue(args);
            Calls.Enqueue($"{method.Name}({string.Join(",", args ?? Array.Empty<object>())})");
            return answer;
        }

        /// <summary>Waits for a call that starts with the text given.</summary>
        public void WaitFor(string call)
        {
            Assert.True(SpinWait.SpinUntil(() => Calls.Any(c => c.StartsWith(call, StringComparison.Ordinal)), TimeSpan.FromSeconds(5)), $"{call} not in [{string.Join("; ", Calls)}]");
        }
    }

    [Collection(UiContainer.Collection)]
    public class IntentTests : IClassFixture<IntentContainer>
    {
        private readonly IntentContainer _app;

        public IntentTests(IntentContainer app) => _app = app;

        [Fact]
        public void EveryIntentHasAHandlerTheWorkerSubscribes()
        {
            var handled = _app.Container.Resolve<IReadOnlyCollection<ICloudDriveEventHandler>>()
                .Select(h => h.GetType().BaseType)
                .Where(t => t.IsGenericType)
                .Select(t => t.GetGenericArguments()[0])
                .ToList();
            var intents = typeof(App).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(UserIntentEvent).IsAssignableFrom(t));

            Assert.Empty(intents.Where(i => handled.Count(h => h == i) != 1).Select(i => i.Name));
        }

        [Fact]
        public void RetryIntentsRequeueTheErroredUploadsDownloadsAndSyncItems()
        {
            _app.Bus.Publish(new RetryErroredUploadsIntent("schedule-1"));
            _app.Bus.Publish(new RetryErroredUploadsIntent());
            _app.Bus.Publish(new RetryErroredDownloadsIntent());
            _app.Bus.Publish(new RetryFailedSyncItemsIntent());

            _app.Uploads.WaitFor("RetryErrored(schedule-1)");
            _app.Uploads.WaitFor("RetryErrored(ManualUpload)");
            _app.Downloads.WaitFor("RetryErrored()");
            _app.Sync.WaitFor("ResetErroredToWaiting()");
        }

        [Fact]
        public void ClearIntentsClearTheHistoryOnlyOnceTheCustomerConfirms()
        {
            // The confirm's second button (Cancel, 1001), then the first (1000) for each.
            _app.Bus.Publish(new ClearCompletedUploadsIntent());
            User.Answer(1001);

            _app.Bus.Publish(new ClearCompletedUploadsIntent());
            _app.Bus.Publish(new ClearProcessedDownloadsIntent());
            User.Answer(1000);
            User.Answer(1000);

            _app.UploadHistory.WaitFor("ClearCompleted(ManualUpload)");
            _app.DownloadHistory.WaitFor("ClearProcessed()");
            Assert.Single(_app.UploadHistory.Calls, c => c.StartsWith("ClearCompleted", StringComparison.Ordinal));
        }

        [Fact]
        public void ResumeAllUnpausesTheSchedulesAndForcesAScanOfEach()
        {
            var schedule = Fake<IScheduleRecord>.Create(f => f.Values["ScheduleId"] = "pictures");
            _app.Schedules.Values["ListSchedules"] = new[] { schedule };

            _app.Bus.Publish(new ResumeAllBackupsIntent());

            _app.Schedules.WaitFor("UpdateSchedulesPauseState(False)");
            _app.Scanner.WaitFor("RequestScan(");
            var request = (BackupScanRequest)_app.Scanner.Arguments.Single(a => a[0] is BackupScanRequest)[0];
            Assert.Same(schedule, request.Record);
            Assert.True(request.ForceScan);
            Assert.Equal(BackupScanType.QuickScan, request.BackupScanType);
        }

        [Fact]
        public void NameConflictsOfABackupWithARuleAreResolvedByItInTheUploads()
        {
            var schedule = Fake<IScheduleRecord>.Create(f => { f.Values["ScheduleId"] = "documents"; f.Values["ConflictResolution"] = ConflictResolution.SaveAsNew; });
            _app.Schedules.Values["GetScheduleRecordById"] = schedule;

            _app.Bus.Publish(new ResolveScheduleNameConflictsEvent("documents", 3));

            _app.UploadHistory.WaitFor("ResolveNameConflictsForSchedule(documents,SaveAsNew)");
        }

        [Fact]
        public void ShowBackupErrorsOpensTheErrorWindowOfThatBackup()
        {
            var errors = _app.Container.Resolve<IBackupErrorWindowService>();

            _app.Bus.Publish(new ShowBackupErrorWindowIntent("ManualUpload"));

            Assert.True(SpinWait.SpinUntil(() => errors.IsOpen, TimeSpan.FromSeconds(5)));
            _app.UploadHistory.WaitFor("GetAll(");
        }

        [Fact]
        public void UpdateNowInstallsAndAFailedInstallShowsTheFailedDialog()
        {
            var settings = Fake<IUpdateSettings>.Create();
            _app.Updater.Values["UpdateApp"] = Task.FromResult(false);

            _app.Bus.Publish(new UpdateAppEvent(settings));

            _app.Updater.WaitFor($"UpdateApp({settings},{StubInstallerMode.Unattended})");
            _app.Updater.WaitFor("ShowUpdateFailedDialogAsync()");
        }

        [Fact]
        public void PopupCenterKeepsOneQuotaNoticeTellsTheBusItIsUnreadAndElapsesIt()
        {
            var center = _app.Container.Resolve<IPopupNotificationCenter>();
            var unread = 0;
            using var subscription = _app.Bus.OfType<PopupNotificationUnreadEvent>().Subscribe(_ => Interlocked.Increment(ref unread));

            center.Publish(NotificationFactory.Create(NotificationType.NearQuota, isNew: true));
            center.Publish(NotificationFactory.Create(NotificationType.NearQuota, isNew: true));

            Assert.Single(center.Notifications, n => n.Type == NotificationType.NearQuota);
            Assert.True(SpinWait.SpinUntil(() => unread == 1, TimeSpan.FromSeconds(5)));
            center.ElapseTypes(NotificationType.NearQuota);
            Assert.DoesNotContain(center.Notifications, n => n.Type == NotificationType.NearQuota);
        }

        [Fact]
        public void ToastIsShownOnceByItsDedupeIdAndItsActionRunsWhenClicked()
        {
            var toasts = _app.Container.Resolve<IToastNotificationService>();
            var toast = new AppStatusNotification { Title = "Backup", Message = Guid.NewGuid().ToString(), ActionButtonText = "Open", DedupeId = Guid.NewGuid().ToString() };
            var clicked = 0;
            toast.OnActionClicked.Subscribe(_ => clicked++);

            Assert.True(toasts.Publish(toast));
            Assert.False(toasts.Publish(toast));
            var center = NSUserNotificationCenter.DefaultUserNotificationCenter;
            var shown = center.DeliveredNotifications.Single(n => n.InformativeText == toast.Message);
            Assert.True(shown.Presented);
            Assert.Equal("Open", shown.ActionButtonTitle);
            center.Activate(shown, NSUserNotificationActivationType.ActionButtonClicked);

            Assert.Equal(1, clicked);
            Assert.True(toasts.Publish(toast));
        }

        [Fact]
        public void ConditionalHandlerIsSubscribedUntilSatisfiedAndStaysSatisfiedAcrossRestarts()
        {
            var handler = _app.Container.Resolve<SatisfiedOnFirstEvent>();

            _app.Bus.Publish(new AppUiReadyEvent());
            Assert.True(SpinWait.SpinUntil(() => handler.IsSatisfied(), TimeSpan.FromSeconds(5)));
            _app.Bus.Publish(new AppUiReadyEvent());
            Thread.Sleep(200);

            Assert.Equal(1, handler.Count);
            // The key is kept in the customer's settings file: a new run finds it satisfied, and its
            // worker does not subscribe it.
            var settings = new CustomerSettings(new SettingsDatabase(_app.SettingsPath), _app.Container.Resolve<IAppSettings>());
            Assert.True(new SatisfiedOnFirstEvent(settings).IsSatisfied());
            Assert.False(new SatisfiedOnFirstEvent(Fake<ICustomerSettings>.Create(f => f.Values["SatisfiedConditonalEventHandlers"] = new Dictionary<ConditionalEventHandlerKey, DateTimeOffset>())).IsSatisfied());
        }
    
        [Fact]
        public void NearQuotaTriggerRepeatsAfterItsIntervalAndStopsAtItsFinalDate()
        {
            var start = DateTimeOffset.Now;
            var clock = Fake<IClock>.Create(f => f.Values["Now"] = start);
            var settings = new CustomerSettings(new SettingsDatabase(Path.Combine(_app.Folder, "trigger.json")), _app.Container.Resolve<IAppSettings>());
            var trigger = new PersistedRepeatableTriggerState(settings, ConditionalEventHandlerKey.NearQuotaEventHandler,
                ConditionalEventHandlerKey.NearQuotaEventHandlerEnd, NearQuotaEventHandler.DaysUntilNextDisplay, NearQuotaEventHandler.DaysUntilFinalAttempt, clock);
            Assert.True(trigger.CanRepeat());

            trigger.TriggerSucceeded();
            Fake<IClock>.Of(clock).Values["Now"] = start.AddDays(29);
            Assert.False(trigger.CanRepeat());
            Fake<IClock>.Of(clock).Values["Now"] = start.AddDays(31);
            Assert.True(trigger.CanRepeat());
            trigger.TriggerSucceeded();
            Fake<IClock>.Of(clock).Values["Now"] = start.AddDays(90);
            Assert.False(trigger.CanRepeat());
        }
}
}
