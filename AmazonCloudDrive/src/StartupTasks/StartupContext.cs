/*
 * Holds the settings for one application launch, built from command-line arguments by the static
 * Parse method with a Mono.Options OptionSet. Each option's callback writes straight onto the
 * context while the arguments are parsed, so when two options touch the same property, the later
 * one on the command line wins. After parsing, Parse derives ShowPhotoOnboarding and, for the
 * Testing startup source, forces metrics, debug logging and exit-on-crash. The private constructor
 * leaves Parse as the only way to create a context, while properties with public setters can still
 * change afterwards.
 */
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Workers;
using Mono.Options;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Amazon.CloudDrive.StartupTasks
{
    public class StartupContext
    {
        public LogEventLevel LogLevel { get; private set; } = LogEventLevel.Information;
        public string FolderToBackup { get; set; } = string.Empty;
        public string LanguageOverride { get; private set; } = string.Empty;
        public IDictionary<string, string> WeblabOverrides { get; } = new Dictionary<string, string>();

        private StartupContext()
        {
        }

        public AppStartupFlags StartupSource { get; set; }
        public CrashSetting CrashSetting { get; private set; }
        public string UploadPath { get; private set; }
        public bool TrustCharlesProxy { get; private set; }
        public bool UseCharlesProxyConfig { get; private set; }
        public bool ShowVersion { get; private set; }
        public bool WriteMetricsToDatabase { get; private set; }
        public bool Reopen { get; set; }
        public bool CustomerWasShownLoginWindow { get; set; }
        public bool SyncFolderExistsAndIsValid { get; set; }
        public bool CustomerWasShownOnboardingWindow { get; set; }
        public bool CustomerWasShownFeatureOnboardingScreen { get; set; }
        public bool ShowSyncStatusWindow { get; set; }
        public bool DidColdBootFolders { get; set; }
        public AppMode Enable { get; set; }
        public bool EnablingSync => Enable.HasFlag(AppMode.Sync);
        public bool ShowSyncFolder { get; set; }
        public bool ShowStatusWindow { get; set; }
        public bool ShowPhotoOnboarding { get; set; }
        public bool ShowFullOnboarding { get; set; }
        public Func<IWorker, bool> ClearWorkersPredicate { get; set; }
        public string[] Args { get; private set; }

        public static StartupContext Parse(IEnumerable<string> args)
        {
            _ = args ?? throw new ArgumentNullException(nameof(args));

            // Reuses the input when it is already a string[], so Args and the caller share one
            // array; any other sequence is copied once, so it is enumerated only once.
            var arr = args as string[] ?? args.ToArray();
            var context = new StartupContext { Args = arr };

            // Options without '=' are flags, whose callbacks get a non-null value when the flag is
            // present, so most of them test for null. Options ending in '=' take a value, and '|'
            // separates alternative names, so -u and --upload set the same property.
            var p = new OptionSet
            {
                {
                    "version",
                    "Returns the version of the app and then exits.",
                    v => context.ShowVersion = v != null
                },
                {
                    "metrics",
                    "Writes app metrics to a SQLite database called app-metrics.db",
                    m => context.WriteMetricsToDatabase = m != null
                },
                {
                    "trust-charles",
                    "Trust charles proxy certificates while validating the certificate chain.",
                    t => context.TrustCharlesProxy = t != null
                },
                {
                    "use-charles-config",
                    "Explicitly make use of the CharlesProxy proxy settings for requests.",
                    t => context.UseCharlesProxyConfig = t != null
                },
                {
                    "u=|upload=",
                    "The path to the files you want to queue for upload.",
                    u => context.UploadPath = u
                },
                {
                    "l=|log=",
                    "The level of logging that the application should use when running.",
                    l => SetLogLevel(l, context)
                },
                {
                    "crash-show",
                    "Shows a crash dialog on crash.",
                    c => SetCrashShowSettings(c != null, context)
                },
                { 
                    "crash-hide",
                    "Hides the crash dialog on crash. (production behavior)",
                    c => SetCrashShowSettings(c == null, context)
                },
                {
                    "crash-exit",
                    "Exit the app on crash.",
                    l => SetCrashExitSettings(l != null, context)
                },
                {
                    "crash-restart",
                    "Restarts the app on crash. (production behavior)",
                    l => SetCrashExitSettings(l == null, context)
                },
                {
                    "sync-status-window",
                    "Launches the sync status window if the application is already running.",
                    l => context.ShowSyncStatusWindow = l != null
                },
                {
                    "show-sync-folder",
                    "Launches the sync folder when the sync shortcut is clicked.",
                    l => context.ShowSyncFolder = l != null
                },
                {
                    "show-status-window",
                    "Launches the backup when the backup shortcut is clicked.",
                    l => context.ShowStatusWindow = l != null
                },
                {
                    "weblab=",
                    "Adds a treatment override for a weblab. (ex. WEBLAB_NAME:T1)",
                    context.AddWeblabOverride
                },
                {
                    "folderToBackup=",
                    "Adds a Folder to the Backups",
                    f => context.FolderToBackup = f
                },
                {
                    "lang=|language=",
                    "Run the application in specific supported language.",
                    language => context.LanguageOverride = language
                }
            };

            // Adds one flag for each AppStartupFlags value, under both its lower-case and its
            // declared spelling; for Testing, that is --source-testing or --source-Testing.
            foreach (var value in Enum.GetValues(typeof(AppStartupFlags)))
                p.Add($"source-{value.ToString().ToLowerInvariant()}|source-{value}", "The startup source for the application.", s =>
                {
                    // The callback receives the matched option name, so removing the seven
                    // characters of 'source-' leaves the enum name, which is parsed ignoring case;
                    // a remainder that does not parse leaves StartupSource unchanged.
                    var sourceString = s.Remove(0, "source-".Length);
                    if (Enum.TryParse(sourceString, true, out AppStartupFlags source))
                        context.StartupSource = source;
                });

            p.Add("e=|enable=", "Activates the specified app feature (e.g. '--enable=sync', '--enable=backup').", e =>
            {
                var success = Enum.TryParse(e, true, out AppMode result);
                // A value that does not parse resets Enable to default(AppMode) rather than
                // keeping the value from an earlier --enable.
                context.Enable = success ? result : default;
            });
            
            p.Add("signout", "Flagged when app gets restarted from a signout", _ =>
            {
                // Callbacks run in command-line order, so a --source-* flag placed after --signout
                // replaces this value, and one placed before it is replaced by it.
                context.StartupSource = AppStartupFlags.RestartFromSignout;
            });
            
            p.Parse(arr);

            // No option sets ShowFullOnboarding, so here it still holds false, and photo
            // onboarding is chosen exactly when Sync is not enabled.
            context.ShowPhotoOnboarding = !context.EnablingSync && !context.ShowFullOnboarding;
            // The Testing source overrides --metrics, --log and the crash options wherever they
            // appeared; assigning ExitApp outright also drops any ShowCrash bit.
            if (context.StartupSource == AppStartupFlags.Testing)
            {
                context.WriteMetricsToDatabase = true;
                context.LogLevel = LogEventLevel.Debug;
                context.CrashSetting = CrashSetting.ExitApp;
            }

            return context;
        }

        /// <summary>
        /// Clears only the ExitApp bit, then sets it again when exit is true, so ShowCrash is kept;
        /// if ShowCrash is already set, --crash-exit gives ShowCrash | ExitApp. --crash-restart
        /// passes l == null, which is false when the flag is present, so it clears ExitApp.
        /// </summary>
        private static void SetCrashExitSettings(bool exit, StartupContext o)
        {
            var crashSettingWithExcludedBits = o.CrashSetting & ~CrashSetting.ExitApp;
            if (exit)
            {
                o.CrashSetting = crashSettingWithExcludedBits | CrashSetting.ExitApp;
            }
            else
            {
                o.CrashSetting = crashSettingWithExcludedBits;
            }
        }

        /// <summary>
        /// Same bit handling for ShowCrash: --crash-show sets it, and --crash-hide clears it,
        /// because its present flag makes c == null false; ExitApp is left untouched.
        /// </summary>
        private static void SetCrashShowSettings(bool show, StartupContext o)
        {
            var crashSettingWithExcludedBits = o.CrashSetting & ~CrashSetting.ShowCrash;
            if (show)
            {
                o.CrashSetting = crashSettingWithExcludedBits | CrashSetting.ShowCrash;
            }
            else
            {
                o.CrashSetting = crashSettingWithExcludedBits;
            }
        }

        private static void SetLogLevel(string l, StartupContext o)
        {
            // Accepts a full name or a single letter in any case, so 'W', 'warn' and 'WARN' all
            // give Warning; any other text leaves the level as it was, Information by default.
            switch (l.ToLowerInvariant())
            {
                case "verbose":
                case "v":
                    o.LogLevel = LogEventLevel.Verbose;
                    break;

                case "debug":
                case "d":
                    o.LogLevel = LogEventLevel.Debug;
                    break;

                case "info":
                case "i":
                    o.LogLevel = LogEventLevel.Information;
                    break;

                case "warn":
                case "w":
                    o.LogLevel = LogEventLevel.Warning;
                    break;

                case "error":
                case "e":
                    o.LogLevel = LogEventLevel.Error;
                    break;

                case "fatal":
                case "f":
                    o.LogLevel = LogEventLevel.Fatal;
                    break;
            }
        }

        /// <summary>
        /// Text without a colon is ignored. Otherwise the key is the text before the first colon
        /// and the value runs to the next colon, so 'NAME:T1' maps NAME to T1 and 'A:B:C' maps A to
        /// B; a repeated key keeps its last value.
        /// </summary>
        private void AddWeblabOverride(string option)
        {
            if(option.Contains(":"))
            {
                var optionParts = option.Split(':');
                WeblabOverrides[optionParts[0]] = optionParts[1];
            }
        }
    }
}
