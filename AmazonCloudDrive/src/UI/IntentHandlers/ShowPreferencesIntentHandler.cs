/*
 * Turns each ShowPreferencesIntent it receives into a call that shows the preferences window; the
 * navigation menu's settings entry publishes such intents, and the handler reads nothing from the
 * intent.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.PreferencesWindow;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Opens the preferences window (menu bar "Preferences").
    /// </summary>
    public class ShowPreferencesIntentHandler : IntentEventHandler<ShowPreferencesIntent>
    {
        /// <summary>
        /// Set once by the constructor, which throws on null, so Execute uses it without a check.
        /// </summary>
        [AllowNull] private readonly IPreferencesWindowService _preferencesWindowService;

        public ShowPreferencesIntentHandler([AllowNull] IPreferencesWindowService preferencesWindowService)
        {
            _preferencesWindowService = preferencesWindowService ??
                                        throw new ArgumentNullException(nameof(preferencesWindowService));
        }

        protected override void Execute(ShowPreferencesIntent value)
        {
            _preferencesWindowService.Show();
        }
    }
}
