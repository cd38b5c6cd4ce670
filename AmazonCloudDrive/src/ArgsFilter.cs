using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.StartupTasks;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Start arguments: which ones a restart hands on (the settings of the run: log level,
    /// language, weblab overrides, crash and proxy flags), and whether the customer started the app.
    /// </summary>
    public static class ArgsFilter
    {
        private static readonly string[] KeptPrefixes = { "--log=", "-l=", "--lang=", "--language=", "--weblab=", "--metrics", "--crash-", "--trust-charles", "--use-charles-config", "--enable=", "-e=" };

        public static List<string> Filter(IEnumerable<string> args)
        {
            return (args ?? Enumerable.Empty<string>())
                .Where(arg => arg != null && KeptPrefixes.Any(prefix => arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }

        /// <summary>
        /// True for a start by the customer (double click, Dock, installer), false for a start at
        /// login, a restart or an update.
        /// </summary>
        public static bool IsUserInitiatedStartup(StartupContext args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));

            switch (args.StartupSource)
            {
                case AppStartupFlags.AutoStart:
                case AppStartupFlags.Restart:
                case AppStartupFlags.RestartFromSignout:
                case AppStartupFlags.Updated:
                case AppStartupFlags.AutoPlay:
                case AppStartupFlags.Testing:
                    return false;
                default:
                    return true;
            }
        }
    }
}
