/*
 * Provides static start-up, crash handling and metrics plumbing for a macOS app. Init copies the
 * StartupContext into static state, sets global HTTP options and a certificate callback, hooks the
 * unhandled-exception sources, builds the Autofac container and wraps it for Splat, creates
 * storage folders and then builds the Serilog logger. The lazily resolved service properties
 * depend on the container, so they fail if read before BootstrapDependencyInjection has run. Every
 * hooked exception source goes through WriteCrashLog, which hashes a descriptor, logs a crash
 * report event, counts fatal crashes and then shows a dialog, restarts or exits. Native crash
 * reports are rewritten with a metadata header into the crash-log folder. Business metrics are
 * logged, republished as feedback-request events and optionally stored in the metrics database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reactive;
using System.Reflection;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Config;
using Amazon.CloudDrive.Database.Metrics;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI;
using Amazon.Diagnostics.Spectator.Shared;
using Amazon.Minerva;
using AppKit;
using Autofac;
using Autofac.Builder;
using Foundation;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;
using Splat;
using SQLite;
using SuperSocket.ClientEngine;
using ReactiveUI;
using ILogger = Serilog.ILogger;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using CrashSetting = Amazon.CloudDrive.CrashSetting;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Every member is static, so this class holds process-wide state that any caller can reach
    /// without an instance.
    /// </summary>
    public class App
    {
        /// <summary>
        /// Copied from the startup context in BootstrapStartup and read only by
        /// HandleRemoteCertificateValidationCallback when a certificate fails validation.
        /// </summary>
        static private bool TrustCharlesProxy { get; set; }
        /// <summary>
        /// The logger built in BootstrapLogger is ControlledBy this switch, so later changes to
        /// MinimumLevel take effect on the running logger without rebuilding it. The level is
        /// Information until BootstrapStartup applies the startup value.
        /// </summary>
        static public LoggingLevelSwitch LoggingLevel { get; } = new LoggingLevelSwitch(LogEventLevel.Information);
        /// <summary>
        /// When true, AddBusinessMetricCore also stores each metric's fields through MetricsDb, in
        /// addition to logging it.
        /// </summary>
        static public bool WriteMetricsToDatabase { get; private set; }
        static public bool UseCharlesProxyConfig { get; set; }
        /// <summary>
        /// This is the default for WriteCrashLog when no per-call setting is passed. Only the
        /// ShowCrash and ExitApp flags are tested; without ExitApp a fatal crash leads to a
        /// restart.
        /// </summary>
        static public CrashSetting CrashSetting { get; private set; } = CrashSetting.RestartApp;
        /// <summary>
        /// BootstrapStartup only adds or overwrites keys here and never clears the dictionary, so
        /// overrides from an earlier startup context stay unless a later one replaces them.
        /// </summary>
        public static readonly IDictionary<string, string> WeblabOverrides = new Dictionary<string, string>();
        static public string LanguageOverride { get; private set; } = string.Empty;
        /// <summary>
        /// Created once per process by the static initializer; the "N" format gives 32 hex digits
        /// with no hyphens.
        /// </summary>
        static public string SessionId { get; } = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Generated once per process; see CreateWeblabSessionId for its 3-7-7 digit shape.
        /// </summary>
        static public string WeblabSessionId { get; } = CreateWeblabSessionId();
        public static bool ShuttingDown { get; set; }

        /// <summary>
        /// Assigned by BootstrapDependencyInjection. The container-backed properties and
        /// BootstrapLogger all resolve from it.
        /// </summary>
        private static IContainer _container;
        /// <summary>
        /// These caches are filled on first access by the matching properties below and then reused
        /// for the life of the process; nothing resets them, even if the container is rebuilt.
        /// </summary>
        private static IAppInfo _appInfo;
        private static IAppSettings _appSettings;
        private static IEnvironment _environment;
        private static IEventService _eventService;
        private static IPerformanceEventService _performanceEventService;
        private static IMetricsDatabase _metricsDb;
        private static IPathUtility _pathUtility;
        private static IHealthMetricService _metricsService;
        private static IFeatureGateManager _featureGateManager;
        /// <summary>
        /// Stays null until the container can resolve a customer; ResolveCustomerInfo tries again
        /// on every call while it is null.
        /// </summary>
        private static ICustomerInfo _customerInfo;

        /// <summary>
        /// Register Mac Power state events at the OS level.
        /// </summary>
        public static void RegisterActionsForPowerStateChanges()
        {
            // Asleep
            NSWorkspace.Notifications.ObserveWillSleep((o, e) =>
            {
                // The suspend metric is recorded before the shutdown service is asked to sleep, so
                // it is written while services are still running.
                AddBusinessMetric(BusinessMetrics.SessionSuspend);

                Logger.Information("computer going to sleep");
                // The service is looked up when the notification fires rather than when the
                // handler is registered, so the handlers need the service registered with Splat
                // only by that time.
                IAppShutdown appShutdown = Locator.Current.GetService<IAppShutdown>();
                appShutdown.Sleep();
            });

            // PowerOff
            NSWorkspace.Notifications.ObserveWillPowerOff((o, e) =>
            {
                Logger.Information("computer going to power off");
                IAppShutdown appShutdown = Locator.Current.GetService<IAppShutdown>();
                appShutdown.Quit();
            });

            // Awake
            NSWorkspace.Notifications.ObserveDidWake((o, e) =>
            {
                // Waking counts both as a resume and as a new session start tagged
                // ResumeFromSleep, mirroring the suspend recorded at sleep.
                AddBusinessMetric(BusinessMetrics.SessionResume);
                AddBusinessMetric(
                    BusinessMetrics.SessionStart,
                    eventTag: SessionStartSource.ResumeFromSleep.ToString());

                Logger.Information("computer awaking from sleep");

                IAppRestart appRestart = Locator.Current.GetService<IAppRestart>();
                // The restart argument is lowercased. For example, if the enum member's name is
                // AutoStart, the argument becomes "--source-autostart".
                appRestart.Restart($"--source-{AppStartupFlags.AutoStart}".ToLower());
            });
        }

        /// <summary>
        /// Installs a launchd job from the bundled plist and script. The scripts folder is created
        /// first because it holds the installed copies.
        /// </summary>
        public static void RegisterApplicationRecoveryAndRestart()
        {
            // We use Scripts as working folder.
            if (!Directory.Exists(Constants.ScriptsPath))
            {
                Directory.CreateDirectory(Constants.ScriptsPath);
            }

            // If we are under debugger, we don't want to restart a
            // normal one after it exits.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Under a debugger the method returns after creating the folder but before
                // touching launchd, so no job is loaded.
                return;
            }

            var currentAppBundlePath = NSBundle.MainBundle.BundlePath;
            var currentAppBundleIdentifier = NSBundle.MainBundle.BundleIdentifier;
            var restartAppPlistPath = Path.Combine(Constants.ScriptsPath, "restart_app.plist");
            var restartAppPlistSrcPath = Path.Combine(NSBundle.MainBundle.ResourcePath, "restart_app.plist");
            var restartAppScriptPath = Path.Combine(Constants.ScriptsPath, "restart_app.scpt");
            var restartAppScriptSrcPath = Path.Combine(NSBundle.MainBundle.ResourcePath, "restart_app.scpt");

            // Unload launchctl plist and service, copy the plist and script files from resource to scripts folder, 
            // and replace APPPATH and APPID placeholder.
            var restartTask = NSTask.LaunchFromPath("/bin/sh",
                new[]
                {
                    "-c",
                    "/bin/launchctl unload \"$1\" \n " +
                    "/bin/cp -af \"$2\" \"$3\" \n " +
                    "/bin/cp -af \"$4\" \"$1\"",
                    "",
                    restartAppPlistPath,
                    restartAppScriptSrcPath,
                    restartAppScriptPath,
                    restartAppPlistSrcPath,
                });
            // The empty string fills $0, so $1 is the installed plist, $2 the bundled script, $3
            // the installed script and $4 the bundled plist. The unload runs before the copies so
            // the old job stops before its plist is overwritten. Waiting here makes sure the
            // copied plist exists before it is read below.
            restartTask.WaitUntilExit();

            // A ${SCRIPTPATH} placeholder is also replaced, with the installed script path, so the
            // job runs the copy in the scripts folder rather than the one inside the bundle.
            var plistText = File.ReadAllText(restartAppPlistPath);
            plistText = plistText.Replace("${SCRIPTPATH}", restartAppScriptPath);
            plistText = plistText.Replace("${APPPATH}", currentAppBundlePath);
            plistText = plistText.Replace("${APPID}", currentAppBundleIdentifier);
            File.WriteAllText(restartAppPlistPath, plistText);

            // The job is loaded only after the substituted plist is written, so launchd reads real
            // paths rather than placeholders.
            var loadTask = NSTask.LaunchFromPath("/bin/sh",
                new[]
                {
                    "-c",
                    "/bin/launchctl load \"$1\"",
                    "",
                    restartAppPlistPath
                });
            loadTask.WaitUntilExit();
        }

        /// <summary>
        /// Only unloads the job. The plist and script copies stay in the scripts folder and are
        /// overwritten by the next RegisterApplicationRecoveryAndRestart call.
        /// </summary>
        public static void UnregisterApplicationRecoveryAndRestart()
        {
            // Don't unregister if we are under debugger.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                return;
            }

            // This must be the same path that RegisterApplicationRecoveryAndRestart installs, or
            // launchctl unload refers to a different job file.
            var restartAppPlistPath = Path.Combine(Constants.ScriptsPath, "restart_app.plist");

            // Unregister the macos restart service
            var task = NSTask.LaunchFromPath("/bin/sh",
                new[]
                {
                    "-c",
                    "/bin/launchctl unload \"$1\"",
                    "",
                    restartAppPlistPath
                });
            task.WaitUntilExit();
        }

        /// <summary>
        /// Scans the system crash-report folder and rewrites each report from this app or its
        /// installer into the app's crash-log folder with a metadata header, records a health
        /// metric per report, and deletes the original.
        /// </summary>
        public static void PrepareNativeCrashLogsForUpload()
        {
            /* Sample native crash log filename:
             * 
             *  Amazon Photos-2018-06-25-151909.crash
             * 
             * Sample native crash log file content:
                Process:               Amazon Photos [11007]
                Path:                  /Applications/Amazon Photos.app/Contents/MacOS/Amazon Photos
                Identifier:            com.amazon.clouddrive.darkroom
                Version:               5.2.0.0
                Build Info:            darkroom-580000300000~/CloudDrive/Darkroom/src
                Architecture:          x86_64
                Parent Process:        launchd [1]

                Date/Time:             2018-06-25 15:19:09.750 +0800
                Launch Time:           2018-06-25 15:19:08.179 +0800
                OS Version:            Mac OS X 10.13.4 (17E199)
                Report Version:        12
                Anonymous UUID:        12A29A84-A5AC-9170-0F71-3045CF3EE43A

                Sleep/Wake UUID:       65612BCF-E8BF-4F08-ACF1-82499A62F154

                Time Awake Since Boot: 19000 seconds

                System Integrity Protection: enabled

                Crashed Thread:        10  OS_dispatch_queue_serial_with_target.29

                Exception Type:        EXC_BAD_ACCESS (SIGSEGV)
                Exception Codes:       KERN_INVALID_ADDRESS at 0x00007fedc5280fe8
                Exception Note:        EXC_CORPSE_NOTIFY

                Application Specific Information:
                objc_msgSend() selector name: addAttribute:value:range:

                Kernel Triage:
                VM - pmap_enter failed with resource shortage

                ...

                Thread 10 Crashed:: OS_dispatch_queue_serial_with_target.29
                0   libobjc.A.dylib               	0x00007fff762cfe28 objc_msgSend + 40
                1   AppKit                        	0x00007fff39c0b192 -[NSTextView _addAttribute:value:toRangesForSubstringCheckingInCharacterSet:options:inParagraphs:] + 88
                2   AppKit                        	0x00007fff39c0b075 -[NSTextView _addAttribute:value:inParagraphsInRange:] + 139
                3   AppKit                        	0x00007fff396e1bc4 -[NSConcreteAttributedTextContentStorage addAttribute:value:range:] + 47
                4   AppKit                        	0x00007fff39747588 -[NSTextStorage _updateEditedRange:changeInLength:backingStore:] + 871
                5   AppKit                        	0x00007fff396b28c4 -[NSTextViewSharedData replaceCharactersInRange:withString:deferSelectionChange:] + 368
                6   AppKit                        	0x00007fff395d02b3 -[NSTextView(NSTextView_Editing) shouldChangeTextInRanges:replacementStrings:] + 906

                ...

                Thread 10 crashed with X86 Thread State (64-bit):
                rax: 0x0000746f72705f6e  rbx: 0x00007fedc527fb10  rcx: 0x0000000000004029  rdx: 0x00007fff763e3af0 
                rdi: 0x00007fedc58c4f00  rsi: 0x00007fff763e3ca5  rbp: 0x0000708417b59880  rsp: 0x0000708417b59860 
                r8: 0x00007fedc5280fe8   r9: 0x000000f000200000  r10: 0x0000000105a44fff  r11: 0x0000000105833042 
                r12: 0x00007fff763e3ca5  r13: 0x00007fedc05632b0  r14: 0x00007fedc58c4f00  r15: 0x00007fff763e3af0 
                rip: 0x00007fff762cfe28  rfl: 0x0000000000010202  cr2: 0x00007fedc5280fe8
            */
            var pattern = $"^({NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleDisplayName")}|" + $"{Constants.InstallerNativeCrashFilePrefix}).*.crash$";
            // Accepts file names that start with the bundle display name or the installer prefix
            // and end in crash. Other reports in the folder are left untouched.
            var seriLogRegEx = new Regex(pattern);

            // Each pattern captures one labelled line up to its line break. On macOS
            // System.Environment.NewLine is "\n", which matches the report's line endings.
            var exceptionTypePattern = "Exception Type:.*" + System.Environment.NewLine;
            var exceptionTypeRegEx = new Regex(exceptionTypePattern);

            pattern = "Exception Codes:.*" + System.Environment.NewLine;
            var exceptionCodesRegEx = new Regex(pattern);

            // This pattern spans the header line and the line after it. Because the first colon is
            // the header's own, the trimmed result is the next line; in the sample that is
            // "objc_msgSend() selector name: addAttribute:value:range:".
            pattern = "Application Specific Information:" + System.Environment.NewLine + ".*" + System.Environment.NewLine;
            var exceptionInfoRegEx = new Regex(pattern);

            pattern = "Date/Time:.*" + System.Environment.NewLine;
            var crashTimestampRegEx = new Regex(pattern);

            // With no crash folder nothing is counted or moved.
            if (!Directory.Exists(Constants.NativeCrashLogsPath))
            {
                return;
            }

            string[] files;
            try
            {
                // Only the top level is searched. A failure to list the folder is reported as
                // Crash.Other, which IsCrashFatal treats as non-fatal, so it neither counts toward
                // crash frequency nor restarts the app; it may still show the dialog when
                // CrashSetting has ShowCrash.
                files = Directory.GetFiles(Constants.NativeCrashLogsPath, "*.crash", SearchOption.TopDirectoryOnly);
            }
            catch (Exception e)
            {
                WriteCrashLog(HealthMetrics.Crash.Other, e);
                return;
            }

            // Increment crash counter if any crashes are found
            if (files.Length > 0)
            {
                // The counter goes up once per call whenever any .crash file exists, however many
                // there are and even if none matches this app's name pattern.
                IncrementCrashFrequencyCounter();
            }

            IEnvironment environment = Locator.Current.GetService<IEnvironment>();
            IAppInfo appInfo = Locator.Current.GetService<IAppInfo>();

            foreach (var file in files)
            {
                if (seriLogRegEx.IsMatch(Path.GetFileName(file)))
                {
                    try
                    {
                        // The copy keeps the original file name under Constants.CrashLogsPath.
                        var nativeCrashLogPath = Path.Combine(
                            Constants.CrashLogsPath,
                            Path.GetFileName(file));

                        using (var writer = new StreamWriter(File.OpenWrite(nativeCrashLogPath)))
                        {
                            var nativeCrashLog = File.ReadAllText(file);
                            var exceptionType = "";
                            var exceptionDescription = "";
                            var exceptionArtifact = "";

                            var exceptionMatch = exceptionTypeRegEx.Match(nativeCrashLog).Value;
                            if (!string.IsNullOrWhiteSpace(exceptionMatch))
                            {
                                // For the sample line "Exception Type:        EXC_BAD_ACCESS
                                // (SIGSEGV)", exceptionType becomes "EXC_BAD_ACCESS (SIGSEGV)".
                                exceptionType = exceptionMatch.Substring(exceptionMatch.IndexOf(":") + 1).Trim();
                            }

                            var exceptionInfoMatch = exceptionInfoRegEx.Match(nativeCrashLog).Value;
                            if (!string.IsNullOrWhiteSpace(exceptionInfoMatch))
                            {
                                exceptionArtifact = exceptionInfoMatch.Substring(exceptionInfoMatch.IndexOf(":") + 1).Trim();
                            }

                            var exceptionCodesMatch = exceptionCodesRegEx.Match(nativeCrashLog).Value;
                            if (!string.IsNullOrWhiteSpace(exceptionCodesMatch))
                            {
                                // The description is the text between the first colon and " at ".
                                // For the sample that is "KERN_INVALID_ADDRESS". When " at " is
                                // absent, IndexOf returns -1, the check below fails and the
                                // description stays empty.
                                var codesStart = exceptionCodesMatch.IndexOf(":") + 1;
                                var codesEnd = exceptionCodesMatch.IndexOf(" at ");
                                if (codesEnd > codesStart)
                                {
                                    exceptionDescription = exceptionCodesMatch.Substring(codesStart, codesEnd - codesStart).Trim();
                                }
                            }

                            var timestampMatch = crashTimestampRegEx.Match(nativeCrashLog).Value;
                            // If no Date/Time line exists, the match is empty, IndexOf gives -1
                            // and Substring(0) stays empty, so parsing fails and the current time
                            // is used. The sample "2018-06-25 15:19:09.750 +0800" parses with a
                            // +08:00 offset.
                            timestampMatch = timestampMatch.Substring(timestampMatch.IndexOf(":") + 1).Trim();
                            if (!DateTimeOffset.TryParseExact(
                                timestampMatch,
                                "yyyy'-'MM'-'dd HH':'mm':'ss'.'fff zzz",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out DateTimeOffset crashTimeUtc))
                            {
                                // If we can't parse the crash time, assume it's now.
                                crashTimeUtc = DateTimeOffset.UtcNow;
                            }

                            // The search looks for the text "Thread 0 Crashed". In the sample,
                            // thread 10 crashed, so that report is counted as Background.
                            var isForeground = nativeCrashLog.Contains("Thread 0 Crashed");
                            // One Foreground or Background health metric is added per moved
                            // report. This happens before the write, so it is recorded even if a
                            // later step throws.
                            AddHealthMetric(isForeground ? HealthMetrics.Crash.Foreground : HealthMetrics.Crash.Background);

                            // {0} is a bare "\n" line break. The descriptor hashes exceptionType,
                            // description and artifact concatenated, so reports with the same
                            // three fields share one value. CrashType is "Installer" when the full
                            // path contains the installer prefix, otherwise "Native_Foreground" or
                            // "Native". The original report follows under [Events].
                            writer.Write(
                                "[Metadata]{0}" +
                                "LogType: CrashReport{0}" +
                                "Process: {1}{0}" +
                                "Version: {2}{0}" +
                                "CrashDescriptor: {3}{0}" +
                                "OsBuildNumber: {4}{0}" +
                                "CrashType: {5}{0}" +
                                "CrashTimeUtc: {6}{0}" +
                                "{0}" +
                                "[Events]{0}" +
                                "{7}",
                                "\n",
                                appInfo.SpectatorName,
                                appInfo.Version,
                                (exceptionType + exceptionDescription + exceptionArtifact).ToHashString(),
                                environment.OS,
                                file.Contains(Constants.InstallerNativeCrashFilePrefix) ? "Installer" : isForeground ? "Native_Foreground" : "Native",
                                crashTimeUtc.ToUnixTime(),
                                nativeCrashLog);

                            writer.Flush();
                        }

                        // The source file is deleted only after the writer has flushed and been
                        // disposed. If any step throws, the original stays in place and is
                        // processed again on the next call.
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one file is logged and the loop goes on to the next file.
                        Logger.Error(ex, "Couldn't move native crash.");
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the properties below, this one resolves through the Splat wrapper instead of
        /// _container directly, and caches the result the same way.
        /// </summary>
        private static IHealthMetricService MetricsService => _metricsService ?? (_metricsService = DependencyLocator.GetService<IHealthMetricService>());
        private static IMetricsDatabase MetricsDb => _metricsDb ?? (_metricsDb = _container.Resolve<IMetricsDatabase>());
        public static IPathUtility PathUtility => _pathUtility ?? (_pathUtility = _container.Resolve<IPathUtility>());
        public static IEventService EventService => _eventService ?? (_eventService = _container.Resolve<IEventService>());
        public static IPerformanceEventService PerformanceEventService => _performanceEventService ?? (_performanceEventService = _container.Resolve<IPerformanceEventService>());
        public static IEnvironment Environment => _environment ?? (_environment = _container.Resolve<IEnvironment>());
        public static IAppInfo Info => _appInfo ?? (_appInfo = _container.Resolve<IAppInfo>());
        public static IAppSettings Settings => _appSettings ?? (_appSettings = _container.Resolve<IAppSettings>());
        public static IFeatureGateManager FeatureGates => _featureGateManager ?? (_featureGateManager = _container.Resolve<IFeatureGateManager>());
        /// <summary>
        /// Reads Log.Logger on every use, so calls made before BootstrapLogger go to whatever
        /// logger Serilog held at that time.
        /// </summary>
        public static ILogger Logger => Log.Logger;
        public static string[] StartupArgs { get; private set; }
        public static AutofacDependencyResolver DependencyLocator { get; private set; }

        /// <summary>
        /// The order matters. Startup values are applied before anything reads them, the container
        /// must exist before BootstrapDirectories uses Info, and folders must exist before the
        /// logger opens files in LogsPath. Trace listeners are cleared first so no default listener
        /// receives output before the Serilog listener is added.
        /// </summary>
        public static void Init(StartupContext startup)
        {
            StartupArgs = startup.Args;

            Trace.Listeners.Clear();

            FodySetup.Validate();

            BootstrapStartup(startup);
            BootstrapServicePointManager();
            BootstrapUnhandledExceptions();
            // ReactiveUI's main-thread scheduler is the main run loop, as its Cocoa platform sets
            // it; left alone it would be the thread pool, and views updated on it race.
            RxApp.MainThreadScheduler = Services.Scheduler.MainThreadScheduler;
            BootstrapDependencyInjection();
            BootstrapDirectories();
            BootstrapLogger();

            // Configure JSON serialization behaviors.
            JsonConvertConfig.Configure();

            // These banners come after BootstrapLogger, so unlike the ones in BootstrapStartup
            // they reach the configured sinks.
            Logger.Information("========== Application Initialized ==========");
            Logger.Information("========== {0} ==========", startup.LogLevel);
            if (startup.StartupSource == AppStartupFlags.Testing)
            {
                Logger.Information("========== Application In Testing Mode ==========");
            }
        }

        /// <summary>
        /// As a plain Subject this replays nothing: subscribers see only the contexts published
        /// after they subscribe.
        /// </summary>
        private static readonly Subject<StartupContext> _startupContextChanged = new Subject<StartupContext>();

        /// <summary>
        /// Fires whenever the startup context changes.
        /// </summary>
        public static IObservable<StartupContext> StartupContextChanged => _startupContextChanged;

        /// <summary>
        /// Also callable after Init. Each call changes the live log level through the switch and
        /// replaces the static settings. The context is published only after all statics are
        /// updated, so subscribers read the new values.
        /// </summary>
        public static void BootstrapStartup(StartupContext startup)
        {
            // When reached from Init these lines run before BootstrapLogger, so they go to
            // whatever Log.Logger was at that point.
            Logger.Information("========== {0} ==========", startup.LogLevel);
            if (startup.StartupSource == AppStartupFlags.Testing)
            {
                Logger.Information("========== Application In Testing Mode ==========");
            }

            LoggingLevel.MinimumLevel = startup.LogLevel;
            CrashSetting = startup.CrashSetting;
            WriteMetricsToDatabase = startup.WriteMetricsToDatabase;
            TrustCharlesProxy = startup.TrustCharlesProxy;
            UseCharlesProxyConfig = startup.UseCharlesProxyConfig;
            startup.WeblabOverrides.ForEach(kv => WeblabOverrides[kv.Key] = kv.Value);
            LanguageOverride = startup.LanguageOverride;
            _startupContextChanged.OnNext(startup);
        }

        /// <summary>
        /// These settings are global for ServicePointManager-based connections. The connection
        /// limit scales with cores; with 8 cores it is 96 per endpoint. MaxServicePoints 0 removes
        /// the cap on endpoints, and idle connections close after 10000 ms. Expect100Continue off
        /// sends request bodies without waiting for a 100 Continue reply.
        /// </summary>
        public static void BootstrapServicePointManager()
        {
            ServicePointManager.UseNagleAlgorithm = false;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.DefaultConnectionLimit = System.Environment.ProcessorCount * 12;
            ServicePointManager.MaxServicePoints = 0;
            ServicePointManager.MaxServicePointIdleTime = 10000;
            ServicePointManager.ServerCertificateValidationCallback = HandleRemoteCertificateValidationCallback;
        }

        /// <summary>
        /// The certificate is accepted exactly when the platform reported SslPolicyErrors.None,
        /// apart from the override block guarded by the trust flag from the startup context. Every
        /// rejection is logged at Fatal level with the reason and the certificate.
        /// </summary>
        private static bool HandleRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            var certificateValid = sslPolicyErrors == SslPolicyErrors.None;

            if (TrustCharlesProxy && !certificateValid)
            {
                var cert = certificate as X509Certificate2;
                if (cert != null && cert.NotAfter > DateTime.Now && cert != null)
                {
                     if (cert.IssuerName?.Name != null  && cert.IssuerName.Name.StartsWith("C=NZ, S=Auckland, L=Auckland, O=XK72 Ltd, OU=http://charlesproxy.com/ssl, CN=\"Charles Proxy Custom Root Certificate", StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
                if (certificate.Issuer.StartsWith("C=NZ, S=Auckland, L=Auckland, O=XK72 Ltd, OU=http://charlesproxy.com/ssl, CN=\"Charles Proxy Custom Root Certificate", StringComparison.Ordinal))
                {
                    return true;
                }
            }


            if (!certificateValid)
            {
                Logger.Fatal("certificate not valid: reason: {reason}, certificate: {certificate}", sslPolicyErrors, certificate);
            }

            return certificateValid;
        }

        public static void BootstrapDependencyInjection()
        {
            // Modules are discovered by scanning the executing assembly, so a new Autofac Module
            // in that assembly is picked up without editing this method.
            var builder = new ContainerBuilder();
            builder.RegisterLogger();
            builder.RegisterAssemblyModules(Assembly.GetExecutingAssembly());
            builder.RegisterSource(new AutofacDependencyResolver.RuntimeRegistrationSource());

            // Register Constant so we can access our Dependency Resolver later.
            _container = builder.Build();

            // Store our custom dependency resolver for Splat.
            DependencyLocator = new AutofacDependencyResolver(_container);
            // The resolver registers itself as Splat's IDependencyResolver so code that resolves
            // that interface gets this same instance.
            DependencyLocator.Register(() => DependencyLocator, typeof(IDependencyResolver));
        }

        /// <summary>
        /// Each Info path comes from the container-backed IAppInfo. Directory.CreateDirectory also
        /// creates missing parent folders, and the Exists checks only skip calls that are not
        /// needed.
        /// </summary>
        public static void BootstrapDirectories()
        {
            if (!Directory.Exists(Info.LocalStoragePath))
            {
                Directory.CreateDirectory(Info.LocalStoragePath);
            }

            if (!Directory.Exists(Info.DatabaseStoragePath))
            {
                Directory.CreateDirectory(Info.DatabaseStoragePath);
            }

            if (!Directory.Exists(Info.LogsPath))
            {
                Directory.CreateDirectory(Info.LogsPath);
            }

            if (!Directory.Exists(Info.CrashLogsPath))
            {
                Directory.CreateDirectory(Info.CrashLogsPath);
            }
            
            if (!Directory.Exists(Info.ThumbnailsPath))
            {
                Directory.CreateDirectory(Info.ThumbnailsPath);
            }
        }

        public static void BootstrapLogger()
        {
            var loggerConfiguration = new LoggerConfiguration();
            // These uploader, timer and settings instances come from the container, so their
            // registrations must be complete before the logger is built.
            var businessMetricUploader = _container.Resolve<BusinessMetricUploader>();
            var logUploader = _container.Resolve<LogUploader>();
            var tickTockTimer = _container.Resolve<TickTockTimer>();
            var appSettings = _container.Resolve<IAppSettings>();

            // All sinks sit behind the LoggingLevel switch. The main log accepts Verbose and
            // above, but only what the switch lets through; the error log takes Error and above.
            // The main sink is also registered in Splat as IAmazonLogs. 5242880 bytes is 5 MiB.
            // The crash report path gets a trailing slash.
            loggerConfiguration
                .MinimumLevel.ControlledBy(LoggingLevel)
                .WriteTo.AmazonLog(logUploader, Path.Combine(Info.LogsPath, "AmazonCloudDrive.log"), LogEventLevel.Verbose,
                    registerSink: sink => Locator.CurrentMutable.RegisterConstant(sink, typeof(IAmazonLogs)))
                .WriteTo.AmazonLog(logUploader, Path.Combine(Info.LogsPath, "AmazonCloudDrive.error.log"), LogEventLevel.Error)
                .WriteTo.BusinessMetrics(businessMetricUploader, Path.Combine(Info.LogsPath, "AmazonCloudDrive.business.log"), tickTockTimer, appSettings, 5242880L, 5)
                .WriteTo.CrashReport(Info.CrashLogsPath + "/");

            Log.Logger = loggerConfiguration.CreateLogger();

            // Clearing again before adding the Serilog listener leaves exactly one listener, so
            // Trace output flows into the logger just built.
            Trace.Listeners.Clear();
            Trace.Listeners.Add(new SerilogTraceListener() { Name = "Serilog" });
        }

        public static void DeleteCrashFrequencyCounter()
        {
            CrashFrequencyHelper.Instance.DeleteContents();
        }

        /// <summary>
        /// Returns the new count; WriteCrashLog compares it with 10 to flag too many fatal crashes.
        /// </summary>
        public static int IncrementCrashFrequencyCounter()
        {
            return CrashFrequencyHelper.Instance.IncrementCrashFrequencyCounter();
        }

        public static void KillThisInstanceIfCrashedTooFrequently(Action onKill = null)
        {
            CrashFrequencyHelper.Instance.KillThisInstanceIfCrashedTooFrequently(onKill);
        }

        /// <summary>
        /// Maps the startup source to a session-start tag. Restart and any source not listed, such
        /// as Testing, fall back to AppOpened.
        /// </summary>
        public static void AddSessionStartBusinessMetric(StartupContext startup)
        {
            var source = SessionStartSource.AppOpened;
            switch (startup.StartupSource)
            {
                case AppStartupFlags.Installed:
                    source = SessionStartSource.NewInstall;
                    break;
                case AppStartupFlags.Updated:
                    source = SessionStartSource.UpgradeRestart;
                    break;
                case AppStartupFlags.AutoStart:
                    source = SessionStartSource.Startup;
                    break;
                case AppStartupFlags.Restart:
                    source = SessionStartSource.AppOpened;
                    break;
                case AppStartupFlags.StartMenu:
                    source = SessionStartSource.AppOpenedFromStartMenu;
                    break;
                case AppStartupFlags.Desktop:
                    source = SessionStartSource.AppOpenedFromDesktop;
                    break;
                case AppStartupFlags.AutoPlay:
                    source = SessionStartSource.AppOpenedFromAutoplay;
                    break;
            }
            AddBusinessMetric(BusinessMetrics.SessionStart, eventTag: source.ToString());
        }

        /// <summary>
        /// The Weblab Session variable.
        /// </summary>
        public static string CreateWeblabSessionId()
        {
            // Each of the 17 iterations appends one digit from 0 to 9, with hyphens after the 3rd
            // and 10th digits. The result is 19 characters in a 3-7-7 shape, such as
            // "123-4567890-1234567". Random is seeded from the clock and is not a cryptographic
            // generator.
            string wssid = "";
            Random random = new Random();
            for (int i = 0; i < 17; ++i)
            {
                wssid += random.Next(10);
                if (i == 2 || i == 9)
                {
                    wssid += "-";
                }
            }

            return wssid;
        }

        public static void AddBusinessMetric(BusinessMetrics eventName, long eventCount = 1, string eventTag = null,
            string pageName = null, string status = null, LogEventLevel level = LogEventLevel.Information)
        {
            // Info and Environment resolve from the container, so this needs
            // BootstrapDependencyInjection to have run, including when called from the power-state
            // handlers.
            var appInfo = Info;
            var environment = Environment;
            var metric = BusinessMetricEvent.Fire(ResolveCustomerInfo(), eventName, appInfo, environment, eventCount, eventTag, pageName, level, status);
            AddBusinessMetricCore(metric);
        }

        public static void AddBusinessMetric(Dictionary<BusinessMetricFields, object> fields, LogEventLevel level = LogEventLevel.Information)
        {
            var appInfo = Info;
            var environment = Environment;
            var metric = BusinessMetricEvent.Fire(ResolveCustomerInfo(), fields, appInfo, environment, level);
            AddBusinessMetricCore(metric);
        }

        /// <summary>
        /// Returns CustomerInfo.UnknownCustomer while no customer can be resolved, without caching
        /// that fallback. The first successful TryResolve fills _customerInfo for all later calls.
        /// </summary>
        private static ICustomerInfo ResolveCustomerInfo()
        {
            if (_customerInfo == null && !_container.TryResolve(out _customerInfo))
            {
                return CustomerInfo.UnknownCustomer;
            }

            return _customerInfo;
        }

        /// <summary>
        /// Every metric is logged first and then republished as a feedback request. It is stored in
        /// the database only when WriteMetricsToDatabase was set at startup.
        /// </summary>
        private static void AddBusinessMetricCore(BusinessMetricEvent metric)
        {
            Logger.Write(metric);

            TriggerFeedbackRequest(metric);

            // Write to database if enabled.
            if (WriteMetricsToDatabase)
            {
                MetricsDb.AddBusinessMetric(metric.Fields);
            }
        }

        private static void TriggerFeedbackRequest(BusinessMetricEvent metric)
        {
            metric.Fields.TryGetValue(BusinessMetricFields.EVENT_NAME, out object eventName);
            metric.Fields.TryGetValue(BusinessMetricFields.PAGE_NAME, out object pageName);
            metric.Fields.TryGetValue(BusinessMetricFields.EVENT_TAG, out object eventTag);

            // Missing fields leave the out values null; in a non-leading position they join as
            // empty text. For example, event X with no page name and tag Y gives "X__Y".
            string eventIdentifier = string.Join("_", eventName, pageName, eventTag);

            EventService.Publish(new FeedbackRequestEvent(eventIdentifier));
        }

        public static void AddHealthMetric(Enum counterName, long counterValue = 1, string message = null, LogEventLevel level = LogEventLevel.Information)
        {
            MetricsService.AddHealthMetric(counterName, counterValue, message, level);
        }

        /// <summary>
        /// Add a health metric with additional dimensions encoded in the event's name and in the available data for the
        /// metric emitters.
        /// </summary>
        /// <param name="counterName">The name of the counter</param>
        /// <param name="pivotName">A pivot for this counter value</param>
        /// <param name="counterValue">The value of the counter</param>
        /// <param name="message">A message that represents the metric</param>
        /// <param name="level">An enum level of the current message's verbosity</param>
        public static void AddHealthMetricWithPivot(Enum counterName, Enum pivotName, long counterValue = 1, string message = null, LogEventLevel level = LogEventLevel.Information)
        {
            MetricsService.AddHealthMetricWithPivot(counterName, pivotName, counterValue, message, level);
        }

        public static void AddHealthMetricWithDimensions(Enum metricName, long metricValue = 1, IDictionary<Enum, object> dimensions = null)
        {
            // A null dimensions argument is replaced with an empty dictionary, so the metrics
            // service always receives a non-null map.
            MetricsService.AddHealthMetric(metricName, metricValue, dimensions ?? new Dictionary<Enum, object>());
        }

        /// <summary>
        /// Throws ArgumentNullException when one of the given arguments is null (the message tells
        /// which, by its place).
        /// </summary>
        public static void NullGuard(params object[] arguments)
        {
            // Positions in the message are 1-based. A null second argument throws with ParamName
            // "argument 2". Checking stops at the first null found.
            for (var i = 0; i < arguments.Length; i++)
            {
                if (arguments[i] == null)
                {
                    throw new ArgumentNullException($"argument {i + 1}", "[NullGuard] argument is null.");
                }
            }
        }

        /// <summary>
        /// Add a health metric with any number of pivots.
        /// </summary>
        /// <param name="counterName">The name of the counter</param>
        /// <param name="pivotNames">Key indices that are the dimensions of this data point</param>
        /// <param name="counterValue">The value of the counter</param>
        /// <param name="message">A message that represents the metric</param>
        /// <param name="level">An enum level of the current message's verbosity</param>
        public static void AddHealthMetricWithPivots(Enum counterName, IEnumerable<Enum> pivotNames, long counterValue = 1, string message = null, LogEventLevel level = LogEventLevel.Information)
        {
            MetricsService.AddHealthMetricWithPivots(counterName, pivotNames, counterValue, message, level);
        }

        /// <summary>
        /// Register for common managed exceptions to be handled and logged globally.
        /// Unhandled exceptions will crash the app.
        /// Do not re-register exception handling later in the app.
        /// </summary>
        static void BootstrapUnhandledExceptions()
        {
            // Task Scheduler
            TaskScheduler.UnobservedTaskException += OnTaskSchedulerOnUnobservedTaskException;

            // AppDomain
            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainOnUnhandledException;

            // Rx
            RxApp.DefaultExceptionHandler = Observer.Create<Exception>(OnRxAppUnhandledException);
        }

        /// <summary>
        /// Public entry point that reports a caller-supplied exception as an App crash, which
        /// IsCrashFatal treats as fatal.
        /// </summary>
        public static void UnhandledException(Exception e)
        {
            WriteCrashLog(HealthMetrics.Crash.App, e, "UnhandledException");
        }

        private static void OnRxAppUnhandledException(Exception e)
        {
            WriteCrashLog(HealthMetrics.Crash.App, e, "RxUnhandledException");
        }

        private static void OnTaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // Marking the exception observed tells the runtime it was handled; whether the app
            // restarts is then decided by WriteCrashLog.
            unobservedTaskExceptionEventArgs.SetObserved();
            WriteCrashLog(HealthMetrics.Crash.App, unobservedTaskExceptionEventArgs.Exception, "UnobservedTaskException");
        }

        private static void OnCurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // This is expected to be an Exception, but can technically be any object.
            var exception = (Exception)unhandledExceptionEventArgs.ExceptionObject;

            // Distinguish SuperSocket crashes from other crashes.
            var type = HealthMetrics.Crash.App;
            // An exception whose throwing method belongs to the SuperSocket assembly is tagged
            // Crash.SuperSocket. IsCrashFatal does not list that tag, so such crashes are neither
            // counted nor followed by a restart from here.
            if (exception.TargetSite?.DeclaringType?.Assembly == SuperSocketAssembly)
            {
                type = HealthMetrics.Crash.SuperSocket;
            }

            WriteCrashLog(type, exception, "UnhandledException");
        }

        /// <summary>
        /// The per-call crashSetting overrides the static CrashSetting. The steps are: optional
        /// debugger break, descriptor and artifact, crash event log, fatal handling, then a dialog
        /// or a restart/exit.
        /// </summary>
        public static void WriteCrashLog(HealthMetrics.Crash type, [NotNull] Exception e, string source = null, CrashSetting? crashSetting = null)
        {
            var setting = crashSetting ?? CrashSetting;

            // Break debugger artificially if needed.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Only breaks when a debugger is attached; otherwise the crash is handled without
                // a pause.
                System.Diagnostics.Debugger.Break();
            }

            // Create a crash descriptor based on the crash type, in a bucketizable format.
            var crashDescriptor = GetCrashDescriptor(e, source);

            // Create a crash type in a bucketizable format.
            var crashType = GetCrashType(type);

            // Create a crash artifact - the body of the crash.
            var crashArtifact = GetCrashArtifact(e, source);

            // Write to the Crash Reporter.
            var crash = CrashReportEvent.Create(Info, Environment, crashDescriptor, crashType, crashArtifact, source);
            Logger.Write(crash);

            // Handling to be executed when the crash is considered fatal.
            var isFatal = IsCrashFatal(type);
            if (isFatal)
            {
                // Set this as an App health metric, based on kind of failure.
                AddHealthMetric(type, level: LogEventLevel.Fatal);

                // Over limit will be caught immediately next app startup and shut the app down.
                var crashCount = IncrementCrashFrequencyCounter();
                // Every fatal crash from the 10th count onward logs this warning and a
                // RestartedTooManyTimes metric. Stopping the app is left to
                // KillThisInstanceIfCrashedTooFrequently at the next start.
                if (crashCount >= 10)
                {
                    Logger.Warning("App crashed {count} times, shutting down on next restart.", crashCount);
                    AddHealthMetric(HealthMetrics.Fatal.RestartedTooManyTimes);
                }

                // The duplicate check runs only for fatal crashes and may quit the app before any
                // dialog or restart below.
                LimitCrashDuplicates(crash);
            }

            // If the crash should display an in-app dialog (typically on fatal crashes).
            // Ignore anything else like SyncQueue exceptions.
            if (setting.HasFlag(CrashSetting.ShowCrash))
            {
                // Show the crash in the UI, and then restart or exit afterwards.
                ShowCrashDialogAndThenRestartOrExit(isFatal, setting, crashDescriptor, crashType, crashArtifact, source);
                // The restart or exit is deferred to the dialog's continuation, so returning here
                // keeps RestartOrExit from running twice.
                return;
            }

            // Restart or exit for fatal crashes.
            RestartOrExit(isFatal, setting);
        }

        /// <summary>
        /// A non-fatal crash does nothing here. A fatal one kills the app when the ExitApp flag is
        /// set and restarts it otherwise, which includes the default RestartApp.
        /// </summary>
        public static void RestartOrExit(bool fatal, CrashSetting crashSetting)
        {
            if (fatal)
            {
                if (crashSetting.HasFlag(CrashSetting.ExitApp))
                {
                    var appShutdown = Locator.Current.GetService<IAppShutdown>();
                    appShutdown.Kill();
                }
                else
                {
                    var appRestart = Locator.Current.GetService<IAppRestart>();
                    appRestart.Restart();
                }
            }
        }

        /// <summary>
        /// ContinueWith with no options runs whether the dialog task completes, faults or is
        /// cancelled, so a fatal crash still restarts or exits after any dialog outcome.
        /// </summary>
        private static void ShowCrashDialogAndThenRestartOrExit(bool fatal, CrashSetting crashSetting, string crashDescriptor, string crashType, string crashArtifact, string contentType)
        {
            var dialogs = Locator.Current.GetService<IDialogService>();
            dialogs.ShowCrash(crashDescriptor, crashType, crashArtifact, contentType)
                .ContinueWith(t => RestartOrExit(fatal, crashSetting));
        }

        /// <summary>
        /// Only App, Foreground and MainClass count as fatal. The Foreground and Background metrics
        /// from native reports are added directly and never pass through here.
        /// </summary>
        public static bool IsCrashFatal(HealthMetrics.Crash type)
        {
            switch (type)
            {
                case HealthMetrics.Crash.App:
                    return true;
                case HealthMetrics.Crash.Foreground:
                    return true;
                case HealthMetrics.Crash.MainClass:
                    return true;
                default:
                    return false;
            }
        }

        private static string GetCrashType(HealthMetrics.Crash type)
        {
            // For example, Crash.App gives "Managed_App".
            return $"{"Managed"}_{type}";
        }

        /// <summary>
        /// Builds three sections from the unwrapped exception: ToString, the demystified trace and
        /// a JSON dump. A JSON failure is written into the text instead of thrown, so a crash
        /// report is produced either way.
        /// </summary>
        private static string GetCrashArtifact(Exception e, [CanBeNull] string source)
        {
            var crashArtifact = new StringBuilder();

            // Unwrap Aggregate exceptions when we can.
            if (e is AggregateException exception)
            {
                e = exception.TryUnwrap();
            }

            if (!string.IsNullOrWhiteSpace(source))
            {
                crashArtifact.AppendLine($"Source: {source}");
            }

            crashArtifact.AppendLine();
            crashArtifact.AppendLine("[Exception]");
            crashArtifact.AppendLine();
            crashArtifact.AppendLine(e.ToString());

            crashArtifact.AppendLine();
            crashArtifact.AppendLine("[Demystified Exception]");
            crashArtifact.AppendLine();
            crashArtifact.AppendLine(e.Demystify().ToString());

            crashArtifact.AppendLine();
            crashArtifact.AppendLine("[Exception JSON]");
            crashArtifact.AppendLine();

            try
            {
                // A new ExceptionContractResolver is used on each call to drop TargetSite and
                // AggregateException.InnerExceptions. NSDictionaryConverter handles native
                // dictionary values the exception may carry.
                var settings = new JsonSerializerSettings
                {
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffK",
                    DateParseHandling = DateParseHandling.DateTimeOffset,
                    DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                    ContractResolver = new ExceptionContractResolver(),
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    TypeNameHandling = TypeNameHandling.None,
                    NullValueHandling = NullValueHandling.Ignore,
                };
                settings.Converters.Add(new NSDictionaryConverter());
                var json = JsonConvert.SerializeObject(e, Formatting.Indented, settings);

                crashArtifact.AppendLine(json);
            }
            catch (Exception serializationException)
            {
                crashArtifact.AppendLine("*** failed to serialize exception to JSON ***");
                crashArtifact.AppendLine(serializationException.ToString());
            }

            return crashArtifact.ToString();
        }

        /// <summary>
        /// Produces a stable hash for grouping similar crashes. It starts from source; null appends
        /// nothing. It then adds type-specific details plus Source, TargetSite, type, HResult and
        /// stack trace for the exception and each InnerException in turn.
        /// </summary>
        private static string GetCrashDescriptor(Exception e, string source)
        {
            // Unwrap Aggregate exceptions when we can.
            if (e is AggregateException exception)
            {
                e = exception.TryUnwrap();
            }

            // OutOfMemoryException is common and can be random.
            if (e is OutOfMemoryException)
            {
                // Every OutOfMemoryException is reported under this one fixed descriptor, because
                // its stack trace varies from one occurrence to the next.
                return "OutOfMemoryException";
            }

            // Calculate a hash of the exception and its stack trace.
            var exceptionInspector = e;
            var bucketBuilder = new StringBuilder();
            bucketBuilder.Append(source);
            do
            {
                // Include any interesting details from the exception type, if any.
                if (exceptionInspector is SQLiteException sqliteException)
                {
                    bucketBuilder.Append(sqliteException.ExtendedResult);
                }

                if (exceptionInspector is ArgumentException argException)
                {
                    bucketBuilder.Append(argException.ParamName);
                }

                if (exceptionInspector is AmazonHttpResponseException amazonHttpResponseException)
                {
                    bucketBuilder.Append(amazonHttpResponseException.StatusCode);
                    bucketBuilder.Append(amazonHttpResponseException.Message);
                }

                bucketBuilder.Append(exceptionInspector.Source);
                bucketBuilder.Append(exceptionInspector.TargetSite);
                bucketBuilder.Append(exceptionInspector.GetType());
                bucketBuilder.Append(exceptionInspector.HResult);
                bucketBuilder.Append(exceptionInspector.StackTrace);

                // Evaluate next (inner) exception.
                exceptionInspector = exceptionInspector.InnerException;
            }
            while (exceptionInspector != null);

            // Hashing the long concatenation gives a fixed-form descriptor. Two crashes share it
            // only when every appended part matches.
            return bucketBuilder.ToString().ToHashString();
        }

        /// <summary>
        /// Runs only when the crash event carries a CrashType property. If the duplicate count from
        /// the event exceeds Settings.MaxCrashDuplicateCount, a metric is recorded and the app
        /// quits.
        /// </summary>
        private static void LimitCrashDuplicates(CrashReportEvent crash)
        {
            if (crash.Properties.TryGetValue("CrashType", out LogEventPropertyValue crashType))
            {
                if (GetCrashDuplicateCount(crash) > Settings.MaxCrashDuplicateCount)
                {
                    AddHealthMetric(HealthMetrics.Crash.DuplicateLimitExceeded);

                    var appShutdown = Locator.Current.GetService<IAppShutdown>();
                    appShutdown.Quit();
                }
            }
        }

        private static int GetCrashDuplicateCount(CrashReportEvent crash)
        {
            // Serilog renders a string scalar with surrounding quotes, so the first and last
            // characters are stripped; for example "\"12\"" becomes "12", which parses to 12. Text
            // that does not parse leaves the result at 0.
            if (crash.Properties.TryGetValue("CrashDuplicateCount", out LogEventPropertyValue duplicateCount))
            {
                // Get the value as a string, and because it is.
                var duplicateCountString = duplicateCount.ToString();

                // Remove the beginning and ending quotation from the crash count string.
                var withoutQuotes = duplicateCountString.Substring(1, duplicateCountString.Length - 2);

                // Parse the integer.
                int.TryParse(withoutQuotes, out int result);

                return result;
            }

            return 0;
        }

        /// <summary>
        /// Used by OnCurrentDomainOnUnhandledException to tell whether the throwing method belongs
        /// to SuperSocket, by comparing assemblies.
        /// </summary>
        private static readonly Assembly SuperSocketAssembly = typeof(ConnectAsyncExtension).Assembly;

        /// <summary>
        /// Used when serializing exceptions for crash artifacts. It keeps Json.NET's default member
        /// handling and switches off only the two properties named below.
        /// </summary>
        public class ExceptionContractResolver : DefaultContractResolver
        {
            public static ExceptionContractResolver Instance { get; } = new ExceptionContractResolver();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var jsonProperty = base.CreateProperty(member, memberSerialization);

                // Fix: if you serialize `System.Exception` explicitly, even using
                // statically type objects which are not overridden using
                // `new Exception` (which would hide the property), then there
                // isn't any way to tell Json.NET to ignore a property that exists
                // only in a subclass of `System.Exception`. So here we just reach
                // into the property definition and tell it not to serialize
                // anything if it's the right property.
                if (jsonProperty.DeclaringType == typeof(Exception) && jsonProperty.PropertyName == nameof(Exception.TargetSite))
                {
                    jsonProperty.ShouldSerialize = _ => false;
                }

                // Very similar to above, but done for the AggregateException type too, just so
                // that the InnerExceptions property is ignored rather than serializing and then causing
                // an infinite loop.
                if (jsonProperty.DeclaringType == typeof(AggregateException) && jsonProperty.PropertyName == nameof(AggregateException.InnerExceptions))
                {
                    jsonProperty.ShouldSerialize = _ => false;
                }

                return jsonProperty;
            }
        }
    }
}
