/*
 * Maps a fixed set of string keys to user-facing text, with each public static property passing
 * its own name as the key to Localize and returning whatever comes back. Localize picks a source
 * on every call from App.LanguageOverride. An empty override means the app bundle's own
 * localization. An override missing from LocalizationHelper.SupportedLanguageCodes is logged and
 * then also uses the bundle. Any other override uses a Localizable.strings table read from disk
 * once into _stringsDictionary and kept from then on. No property keeps its result, so every read
 * repeats the lookup, and a key absent from the chosen source comes back as the bracketed
 * placeholder text that Localize uses as its default.
 */
using System;
using System.IO;
using Foundation;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Resources
{
    /// <summary>
    /// Static, so every caller shares the one cached table in _stringsDictionary and the one choice
    /// of language it holds. Adding a string means adding a property whose key literal matches an
    /// entry in every shipped Localizable.strings. A misspelled literal still compiles and still
    /// returns a string, the placeholder, so the mistake only shows on screen.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Holds the parsed Localizable.strings for the override language, or the English table
        /// when the override's file does not load. It stays null until the first call that takes
        /// the supported-override route; the two bundle routes never read or set it. Once non-null
        /// it is never replaced, so the language chosen on that first call stays in use even if
        /// App.LanguageOverride later names a different supported code.
        /// </summary>
        private static NSDictionary _stringsDictionary = null;

        /// <summary>
        /// Returns the text for source by one of three routes, chosen again on every call. With an
        /// empty override and a key the bundle lacks, GetLocalizedString hands back its value
        /// argument, so the result is the placeholder. With override "fr" supported and fr.lproj
        /// holding the key, the cached dictionary entry is returned. The exception messages print
        /// "&lt;null string&gt;" in place of a null source, so the message can still be built for a
        /// null key.
        /// </summary>
        public static string Localize(string source)
        {
            // Null and empty are treated alike: both send the key to NSBundle, which searches
            // Localizable.strings (a null table name selects it) in the localization the system
            // picked for the bundle from the user's preferred languages. The throw only runs if
            // GetLocalizedString itself yields null. A found key gives its entry, and a missing
            // key gives the placeholder passed as the value argument.
            if (string.IsNullOrEmpty(App.LanguageOverride))
                return NSBundle.MainBundle.GetLocalizedString(source, "[[FIX ME]]", null) ?? throw new InvalidOperationException("Localization string not found: " + (source ?? "<null string>"));

            // The override must equal a key of SupportedLanguageCodes exactly, for example "de"
            // rather than "DE" if only the former is listed. A code outside that set never reaches
            // the file-loading step below, so it is never turned into a .lproj folder name.
            if (!LocalizationHelper.SupportedLanguageCodes.ContainsKey(App.LanguageOverride))
            {
                // No flag records that this was already logged, so while the override stays
                // unsupported every property read writes one more log line. The override is passed
                // as the {0} argument of the message template.
                App.Logger.Information("Language override {0} is not supported. Defaulting to local language.", App.LanguageOverride);
                // Same lookup as the empty-override route, so an unsupported override behaves as
                // if no override were set: the text follows the system's language choice, not the
                // requested code.
                return NSBundle.MainBundle.GetLocalizedString(source, "[[FIX ME]]", null) ?? throw new InvalidOperationException("Localization string not found: " + (source ?? "<null string>"));
            }

            // Loading is postponed until the first call on the supported-override route and
            // skipped afterwards, so the strings files are parsed once instead of once per
            // property read. If both FromFile calls return null, the field stays null and this
            // check runs again on the next call.
            if (_stringsDictionary == null)
            {
                // The path is built as <ResourcePath>/<code>.lproj/Localizable.strings. For
                // example, an override of "de" reads de.lproj/Localizable.strings from the app
                // bundle's resources. A supported code whose table is not shipped reads the
                // English table.
                _stringsDictionary = NSDictionary.FromFile(Path.Combine(NSBundle.MainBundle.ResourcePath, App.LanguageOverride + ".lproj", "Localizable.strings"))
                    ?? NSDictionary.FromFile(Path.Combine(NSBundle.MainBundle.ResourcePath, "en.lproj", "Localizable.strings"));
            }

            // NSDictionary needs an NSObject key, so a new NSString is built from source on each
            // call, and ToString turns the stored NSObject back into text. A key absent from the
            // loaded table makes the indexer return null, which becomes the placeholder. The
            // English table is used only when the whole override file fails to load, not for
            // single missing keys, so one missing entry in fr.lproj shows the placeholder even if
            // English has that key.
            return ((_stringsDictionary[new NSString(source)]?.ToString() ?? "[[FIX ME]]") ?? throw new InvalidOperationException("Localization string not found: " + (source ?? "<null string>")));
        }

        /// <summary>
        /// Every property is get-only and expression-bodied, so each read calls Localize again and
        /// nothing is kept per key. Only the string literal reaches the strings table. Renaming a
        /// property alone leaves its lookup unchanged, but editing the literal alone breaks it
        /// unless the table gains the new key.
        /// </summary>
        public static string clouddrive_desktop_about_close => Localize("clouddrive_desktop_about_close");

        /// <summary>
        /// With no override, NSBundle chooses the .lproj folder from the system's preferred
        /// languages and the localizations the bundle ships. Only when the chosen table lacks this
        /// key does the placeholder come back.
        /// </summary>
        public static string clouddrive_desktop_aboutwindow_copyright => Localize("clouddrive_desktop_aboutwindow_copyright");

        /// <summary>
        /// The key keeps its capital letters. Both NSDictionary and NSBundle compare keys exactly,
        /// so a table entry written as all lower case would not match and this read would give the
        /// placeholder.
        /// </summary>
        public static string clouddrive_desktop_aboutwindow_deviceSerialNumberformat => Localize("clouddrive_desktop_aboutwindow_deviceSerialNumberformat");

        /// <summary>
        /// The privacy notice, terms of use and third-party licence keys below are each separate
        /// lookups. Localize returns text only; nothing here opens or links to anything.
        /// </summary>
        public static string clouddrive_desktop_aboutwindow_privacynotice => Localize("clouddrive_desktop_aboutwindow_privacynotice");

        public static string clouddrive_desktop_aboutwindow_termsofuse => Localize("clouddrive_desktop_aboutwindow_termsofuse");

        public static string clouddrive_desktop_aboutwindow_thirdpartylicenses => Localize("clouddrive_desktop_aboutwindow_thirdpartylicenses");

        /// <summary>
        /// Trace with override "it" listed as supported and nothing cached yet: the first read
        /// builds &lt;ResourcePath&gt;/it.lproj/Localizable.strings, stores the parsed table, and
        /// returns its entry for this key. Reads of any other property after that skip the load.
        /// </summary>
        public static string clouddrive_desktop_aboutwindow_title => Localize("clouddrive_desktop_aboutwindow_title");

        /// <summary>
        /// Localize hands back the stored text unchanged. If the entry holds placeholders for a
        /// version number, they are filled by whoever reads this property, not here.
        /// </summary>
        public static string clouddrive_desktop_aboutwindow_versionformat => Localize("clouddrive_desktop_aboutwindow_versionformat");

        /// <summary>
        /// With App.LanguageOverride set to a code not in SupportedLanguageCodes, reading this
        /// first logs the unsupported-override message and then returns the bundle's entry for this
        /// key in the system language. That is the same text an empty override would give.
        /// </summary>
        public static string clouddrive_desktop_activitywindow_noactivity_header => Localize("clouddrive_desktop_activitywindow_noactivity_header");

        public static string clouddrive_desktop_activitywindow_noactivity_info => Localize("clouddrive_desktop_activitywindow_noactivity_info");

        /// <summary>
        /// Key length plays no part: the whole literal is wrapped in one NSString and compared as a
        /// unit, so long keys such as this one need no special handling.
        /// </summary>
        public static string clouddrive_desktop_activitywindow_noactivity_viewuploadsbuttontitle => Localize("clouddrive_desktop_activitywindow_noactivity_viewuploadsbuttontitle");

        /// <summary>
        /// If the override table loaded but lacks only this key, this property alone shows the
        /// placeholder while its neighbours show translated text. Localize does not retry the
        /// bundle or the English table for one key.
        /// </summary>
        public static string clouddrive_desktop_activitywindow_processingitems_title => Localize("clouddrive_desktop_activitywindow_processingitems_title");

        public static string clouddrive_desktop_activitywindow_remaining_items_format => Localize("clouddrive_desktop_activitywindow_remaining_items_format");

        /// <summary>
        /// Several windows have a _title key of their own (about, activity, ftue, preferences and
        /// others). Each is a distinct table entry, so changing one translation never alters the
        /// others.
        /// </summary>
        public static string clouddrive_desktop_activitywindow_title => Localize("clouddrive_desktop_activitywindow_title");

        public static string clouddrive_desktop_activitywindow_waitingitems_title => Localize("clouddrive_desktop_activitywindow_waitingitems_title");

        /// <summary>
        /// Reads of this property at different times can differ only through App.LanguageOverride
        /// switching between the bundle routes and the cached route. Once the cache is filled,
        /// switching between two supported codes changes nothing.
        /// </summary>
        public static string clouddrive_desktop_applying => Localize("clouddrive_desktop_applying");

        public static string clouddrive_desktop_autoconnect_title => Localize("clouddrive_desktop_autoconnect_title");

        /// <summary>
        /// The bodybackup and bodysafephotos keys are alternatives for the same window. Nothing
        /// here decides which one applies; each property returns its own entry whenever it is read.
        /// </summary>
        public static string clouddrive_desktop_autoconnectwindow_bodybackup => Localize("clouddrive_desktop_autoconnectwindow_bodybackup");

        public static string clouddrive_desktop_autoconnectwindow_bodysafephotos => Localize("clouddrive_desktop_autoconnectwindow_bodysafephotos");

        /// <summary>
        /// Three similar "don't ask again" texts exist under separate keys: this one,
        /// clouddrive_desktop_donotshowmessageagain, and the filenameconflict checkbox text. A
        /// translation changed under one key has no effect on the other two.
        /// </summary>
        public static string clouddrive_desktop_autoconnectwindow_dontaskagain => Localize("clouddrive_desktop_autoconnectwindow_dontaskagain");

        public static string clouddrive_desktop_autoconnectwindow_header => Localize("clouddrive_desktop_autoconnectwindow_header");

        public static string clouddrive_desktop_autoconnectwindow_onetimebackup => Localize("clouddrive_desktop_autoconnectwindow_onetimebackup");

        /// <summary>
        /// Several back-button keys exist besides this one (login_back_button,
        /// ftuewindow_configuredefaultfolderspage_back,
        /// statuswindow_scheduleconfiguration_backbuttontitle), and each is looked up on its own.
        /// </summary>
        public static string clouddrive_desktop_back => Localize("clouddrive_desktop_back");

        /// <summary>
        /// From here the backup_ keys are plain lookups; none of them takes an argument, so counts
        /// or times meant for the text are inserted by the code that reads the property.
        /// </summary>
        public static string clouddrive_desktop_backup_addscheduledbackup => Localize("clouddrive_desktop_backup_addscheduledbackup");

        public static string clouddrive_desktop_backup_complete => Localize("clouddrive_desktop_backup_complete");

        /// <summary>
        /// complete and completewitherror are two entries. Nothing here chooses between them by
        /// error count.
        /// </summary>
        public static string clouddrive_desktop_backup_completewitherror => Localize("clouddrive_desktop_backup_completewitherror");

        public static string clouddrive_desktop_backup_emptytabstatuslabel => Localize("clouddrive_desktop_backup_emptytabstatuslabel");

        public static string clouddrive_desktop_backup_onetimebackupitem_title => Localize("clouddrive_desktop_backup_onetimebackupitem_title");

        /// <summary>
        /// clouddrive_desktop_backup_remainingcount and
        /// clouddrive_desktop_backupitem_remainingcount differ only in their prefix and are
        /// separate keys. Both must exist in each table or the missing one shows the placeholder.
        /// </summary>
        public static string clouddrive_desktop_backup_remainingcount => Localize("clouddrive_desktop_backup_remainingcount");

        public static string clouddrive_desktop_backup_remainingtimeandbytes => Localize("clouddrive_desktop_backup_remainingtimeandbytes");

        public static string clouddrive_desktop_backup_scheduledbackupheader => Localize("clouddrive_desktop_backup_scheduledbackupheader");

        /// <summary>
        /// The backupconfiguration_ group names the settings of one backup. Each property is a
        /// label lookup only and stores none of those settings.
        /// </summary>
        public static string clouddrive_desktop_backupconfiguration_backupdestinationtitle => Localize("clouddrive_desktop_backupconfiguration_backupdestinationtitle");

        public static string clouddrive_desktop_backupconfiguration_backupfolderpathtitle => Localize("clouddrive_desktop_backupconfiguration_backupfolderpathtitle");

        public static string clouddrive_desktop_backupdetailsview_drilldown => Localize("clouddrive_desktop_backupdetailsview_drilldown");

        public static string clouddrive_desktop_backupdetailsview_flatlist => Localize("clouddrive_desktop_backupdetailsview_flatlist");

        /// <summary>
        /// Reading this allocates a fresh NSString for the key on the cached route and passes the
        /// key string to NSBundle on the bundle routes. Neither result is reused, so code that
        /// reads a label in a loop pays for a lookup on every pass.
        /// </summary>
        public static string clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadimmediately => Localize("clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadimmediately");

        public static string clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadlater => Localize("clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadlater");

        /// <summary>
        /// The dialog title, message and button texts for a changed backup interval are four
        /// separate keys. Building the dialog needs all four present in the active table.
        /// </summary>
        public static string clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogmessage_confirmation => Localize("clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogmessage_confirmation");

        public static string clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogmessage_nextuploadtime => Localize("clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogmessage_nextuploadtime");

        public static string clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogtitle => Localize("clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogtitle");

        /// <summary>
        /// The blocknonmediaupload text here and the blocknonmediaupload_modal keys further down
        /// are separate entries even though they share a topic.
        /// </summary>
        public static string clouddrive_desktop_backupconfiguration_blocknonmediaupload_text => Localize("clouddrive_desktop_backupconfiguration_blocknonmediaupload_text");

        public static string clouddrive_desktop_backupconfiguration_calculatingtime => Localize("clouddrive_desktop_backupconfiguration_calculatingtime");

        public static string clouddrive_desktop_backupconfiguration_selectbackupdestination_button => Localize("clouddrive_desktop_backupconfiguration_selectbackupdestination_button");

        public static string clouddrive_desktop_backupconfiguration_selectbackupfolder_button => Localize("clouddrive_desktop_backupconfiguration_selectbackupfolder_button");

        /// <summary>
        /// The select*title keys are four headings, for content filter, file name conflict,
        /// interval and its day or time parts. Localize returns each as stored, with no ordering or
        /// grouping.
        /// </summary>
        public static string clouddrive_desktop_backupconfiguration_selectcontentfiltertitle => Localize("clouddrive_desktop_backupconfiguration_selectcontentfiltertitle");

        public static string clouddrive_desktop_backupconfiguration_selectfilenameconflictresolutiontitle => Localize("clouddrive_desktop_backupconfiguration_selectfilenameconflictresolutiontitle");

        public static string clouddrive_desktop_backupconfiguration_selectinterval_dayofweek_title => Localize("clouddrive_desktop_backupconfiguration_selectinterval_dayofweek_title");

        public static string clouddrive_desktop_backupconfiguration_selectinterval_time_title => Localize("clouddrive_desktop_backupconfiguration_selectinterval_time_title");

        public static string clouddrive_desktop_backupconfiguration_selectintervaltitle => Localize("clouddrive_desktop_backupconfiguration_selectintervaltitle");

        public static string clouddrive_desktop_backupconfiguration_windowtitle => Localize("clouddrive_desktop_backupconfiguration_windowtitle");

        /// <summary>
        /// The three backupeducation keys are independent lookups. Whether a caller shows one or
        /// all of them plays no part in how Localize answers.
        /// </summary>
        public static string clouddrive_desktop_backupeducation_autocontinuous => Localize("clouddrive_desktop_backupeducation_autocontinuous");

        public static string clouddrive_desktop_backupeducation_manualcontinuous => Localize("clouddrive_desktop_backupeducation_manualcontinuous");

        public static string clouddrive_desktop_backupeducation_onetimedragdrop => Localize("clouddrive_desktop_backupeducation_onetimedragdrop");

        /// <summary>
        /// remaincount and remainingcount below are both present as distinct keys; each needs its
        /// own table entry.
        /// </summary>
        public static string clouddrive_desktop_backupitem_completedcount => Localize("clouddrive_desktop_backupitem_completedcount");

        public static string clouddrive_desktop_backupitem_disconnected => Localize("clouddrive_desktop_backupitem_disconnected");

        public static string clouddrive_desktop_backupitem_failedcount => Localize("clouddrive_desktop_backupitem_failedcount");

        public static string clouddrive_desktop_backupitem_remaincount => Localize("clouddrive_desktop_backupitem_remaincount");

        public static string clouddrive_desktop_backupitem_remainingcount => Localize("clouddrive_desktop_backupitem_remainingcount");

        /// <summary>
        /// The pause-all and resume-all backup texts come in pairs. Which one is read is up to the
        /// caller, as Localize keeps no pause state.
        /// </summary>
        public static string clouddrive_desktop_backupscreen_backupinprogress => Localize("clouddrive_desktop_backupscreen_backupinprogress");

        public static string clouddrive_desktop_backupscreen_dragdrop_message => Localize("clouddrive_desktop_backupscreen_dragdrop_message");

        public static string clouddrive_desktop_backupscreen_pauseallbackups => Localize("clouddrive_desktop_backupscreen_pauseallbackups");

        public static string clouddrive_desktop_backupscreen_resumeallbackups => Localize("clouddrive_desktop_backupscreen_resumeallbackups");

        /// <summary>
        /// Only the link's display text comes from the table. Localize returns a string and
        /// performs no navigation.
        /// </summary>
        public static string clouddrive_desktop_blocknonmediaupload_helppagelink => Localize("clouddrive_desktop_blocknonmediaupload_helppagelink");

        public static string clouddrive_desktop_blocknonmediaupload_modal_subtitle => Localize("clouddrive_desktop_blocknonmediaupload_modal_subtitle");

        public static string clouddrive_desktop_blocknonmediaupload_modal_title => Localize("clouddrive_desktop_blocknonmediaupload_modal_title");

        public static string clouddrive_desktop_browse => Localize("clouddrive_desktop_browse");

        /// <summary>
        /// Unit labels (bytes, kilobytes, megabytes, gigabytes, terabytes) are plain lookups; no
        /// number is scaled or formatted here. Showing 1536 bytes as "1.5" plus the kilobytes label
        /// is arithmetic done outside this class.
        /// </summary>
        public static string clouddrive_desktop_bytes => Localize("clouddrive_desktop_bytes");

        /// <summary>
        /// calculating_count and calculating_count_failed are two entries for one display area.
        /// Switching from the first to the second needs a fresh read of the other property, since
        /// neither value changes by itself.
        /// </summary>
        public static string clouddrive_desktop_calculating_count => Localize("clouddrive_desktop_calculating_count");

        public static string clouddrive_desktop_calculating_count_failed => Localize("clouddrive_desktop_calculating_count_failed");

        /// <summary>
        /// Trace with an empty override: the read becomes
        /// NSBundle.MainBundle.GetLocalizedString("clouddrive_desktop_cancel", placeholder, null).
        /// A found entry is returned, and a missing one returns the placeholder rather than the key
        /// itself.
        /// </summary>
        public static string clouddrive_desktop_cancel => Localize("clouddrive_desktop_cancel");

        /// <summary>
        /// The plain close text is a different key from about_close and releasenotes_close, so each
        /// dialog's button label can be translated independently.
        /// </summary>
        public static string clouddrive_desktop_close => Localize("clouddrive_desktop_close");

        /// <summary>
        /// The clouddrivepicker_ group spans buttons, messages and errors of one picker. All of
        /// them are read through the same Localize path and share the one cached table.
        /// </summary>
        public static string clouddrive_desktop_clouddrivepicker_calculating => Localize("clouddrive_desktop_clouddrivepicker_calculating");

        public static string clouddrive_desktop_clouddrivepicker_cancelbutton => Localize("clouddrive_desktop_clouddrivepicker_cancelbutton");

        public static string clouddrive_desktop_clouddrivepicker_download_selectfoldermessage => Localize("clouddrive_desktop_clouddrivepicker_download_selectfoldermessage");

        public static string clouddrive_desktop_clouddrivepicker_downloadbutton => Localize("clouddrive_desktop_clouddrivepicker_downloadbutton");

        /// <summary>
        /// items_count and one_item are the plural and singular forms. Localize does no
        /// pluralisation, so choosing between them by count is left to the reader of these
        /// properties.
        /// </summary>
        public static string clouddrive_desktop_clouddrivepicker_items_count => Localize("clouddrive_desktop_clouddrivepicker_items_count");

        public static string clouddrive_desktop_clouddrivepicker_newfolderbutton => Localize("clouddrive_desktop_clouddrivepicker_newfolderbutton");

        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_createbutton => Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_createbutton");

        /// <summary>
        /// The five newfolderdialog error keys (generic, invalid characters, name conflict, name
        /// too long, no input) are message texts only. No folder name is checked here.
        /// </summary>
        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_errorgeneric => Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_errorgeneric");

        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_errorinvalidcharacters => Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_errorinvalidcharacters");

        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_errornameconflict => Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_errornameconflict");

        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_errornametoolong => Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_errornametoolong");

        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_errornoinput => Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_errornoinput");

        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_message => Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_message");

        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_title => Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_title");

        public static string clouddrive_desktop_clouddrivepicker_nodesizeformat => Localize("clouddrive_desktop_clouddrivepicker_nodesizeformat");

        public static string clouddrive_desktop_clouddrivepicker_nonamefolder => Localize("clouddrive_desktop_clouddrivepicker_nonamefolder");

        /// <summary>
        /// The no-network text exists under picker, refresh, context menu, login and sync keys.
        /// Each is looked up on its own, so one missing translation does not affect the others.
        /// </summary>
        public static string clouddrive_desktop_clouddrivepicker_nonetwork => Localize("clouddrive_desktop_clouddrivepicker_nonetwork");

        public static string clouddrive_desktop_clouddrivepicker_one_item => Localize("clouddrive_desktop_clouddrivepicker_one_item");

        public static string clouddrive_desktop_clouddrivepicker_onlynonmedia => Localize("clouddrive_desktop_clouddrivepicker_onlynonmedia");

        public static string clouddrive_desktop_clouddrivepicker_onlynonmedia_info => Localize("clouddrive_desktop_clouddrivepicker_onlynonmedia_info");

        public static string clouddrive_desktop_clouddrivepicker_refresh_nonetwork_body => Localize("clouddrive_desktop_clouddrivepicker_refresh_nonetwork_body");

        public static string clouddrive_desktop_clouddrivepicker_refresh_nonetwork_title => Localize("clouddrive_desktop_clouddrivepicker_refresh_nonetwork_title");

        public static string clouddrive_desktop_clouddrivepicker_refreshbutton => Localize("clouddrive_desktop_clouddrivepicker_refreshbutton");

        /// <summary>
        /// The root folder name is a displayed label from the table and depends on the active
        /// language. Comparing it against stored folder names would give different answers per
        /// language.
        /// </summary>
        public static string clouddrive_desktop_clouddrivepicker_rootfoldername => Localize("clouddrive_desktop_clouddrivepicker_rootfoldername");

        public static string clouddrive_desktop_clouddrivepicker_selectbutton => Localize("clouddrive_desktop_clouddrivepicker_selectbutton");

        public static string clouddrive_desktop_clouddrivepicker_selectlocationmessage => Localize("clouddrive_desktop_clouddrivepicker_selectlocationmessage");

        public static string clouddrive_desktop_clouddrivepicker_uploadbutton => Localize("clouddrive_desktop_clouddrivepicker_uploadbutton");

        /// <summary>
        /// This key uses context_menu with an underscore, while the following keys use contextmenu.
        /// Keys match only when they are identical, so the two spellings are different entries.
        /// </summary>
        public static string clouddrive_desktop_context_menu_upload => Localize("clouddrive_desktop_context_menu_upload");

        public static string clouddrive_desktop_contextmenu_about => Localize("clouddrive_desktop_contextmenu_about");

        public static string clouddrive_desktop_contextmenu_clouddrivelink => Localize("clouddrive_desktop_contextmenu_clouddrivelink");

        public static string clouddrive_desktop_contextmenu_enablesynctab => Localize("clouddrive_desktop_contextmenu_enablesynctab");

        /// <summary>
        /// The _windows and _windows_gesture variants are chosen by nothing here. Every property is
        /// available on every platform and simply returns its entry, or the placeholder if the
        /// shipped table lacks it.
        /// </summary>
        public static string clouddrive_desktop_contextmenu_exit_windows => Localize("clouddrive_desktop_contextmenu_exit_windows");

        public static string clouddrive_desktop_contextmenu_exit_windows_gesture => Localize("clouddrive_desktop_contextmenu_exit_windows_gesture");

        public static string clouddrive_desktop_contextmenu_hover_no_status_message => Localize("clouddrive_desktop_contextmenu_hover_no_status_message");

        public static string clouddrive_desktop_contextmenu_hover_status_message => Localize("clouddrive_desktop_contextmenu_hover_status_message");

        public static string clouddrive_desktop_contextmenu_manualupload => Localize("clouddrive_desktop_contextmenu_manualupload");

        /// <summary>
        /// The contextmenu_message_ keys are status lines; each read fetches the current language's
        /// text, with no cache of the last status shown.
        /// </summary>
        public static string clouddrive_desktop_contextmenu_message_getchanges => Localize("clouddrive_desktop_contextmenu_message_getchanges");

        public static string clouddrive_desktop_contextmenu_message_nonetwork => Localize("clouddrive_desktop_contextmenu_message_nonetwork");

        public static string clouddrive_desktop_contextmenu_message_overquota => Localize("clouddrive_desktop_contextmenu_message_overquota");

        public static string clouddrive_desktop_contextmenu_message_transfercomplete => Localize("clouddrive_desktop_contextmenu_message_transfercomplete");

        public static string clouddrive_desktop_contextmenu_message_trialexpired => Localize("clouddrive_desktop_contextmenu_message_trialexpired");

        public static string clouddrive_desktop_contextmenu_message_unreadnotifications => Localize("clouddrive_desktop_contextmenu_message_unreadnotifications");

        public static string clouddrive_desktop_contextmenu_message_uploadpaused => Localize("clouddrive_desktop_contextmenu_message_uploadpaused");

        /// <summary>
        /// uploadremaining is returned as stored. A remaining count meant for it is inserted by the
        /// code that uses the text.
        /// </summary>
        public static string clouddrive_desktop_contextmenu_message_uploadremaining => Localize("clouddrive_desktop_contextmenu_message_uploadremaining");

        public static string clouddrive_desktop_contextmenu_message_uptodate => Localize("clouddrive_desktop_contextmenu_message_uptodate");

        public static string clouddrive_desktop_contextmenu_openbackuptab => Localize("clouddrive_desktop_contextmenu_openbackuptab");

        public static string clouddrive_desktop_contextmenu_opendownloadstab => Localize("clouddrive_desktop_contextmenu_opendownloadstab");

        public static string clouddrive_desktop_contextmenu_opensynctab => Localize("clouddrive_desktop_contextmenu_opensynctab");

        public static string clouddrive_desktop_contextmenu_openuploadstab => Localize("clouddrive_desktop_contextmenu_openuploadstab");

        public static string clouddrive_desktop_contextmenu_photoslink => Localize("clouddrive_desktop_contextmenu_photoslink");

        public static string clouddrive_desktop_contextmenu_preferences => Localize("clouddrive_desktop_contextmenu_preferences");

        /// <summary>
        /// The preferences menu text and its _windows_gesture variant are separate entries, with no
        /// platform test made here.
        /// </summary>
        public static string clouddrive_desktop_contextmenu_preferences_windows_gesture => Localize("clouddrive_desktop_contextmenu_preferences_windows_gesture");

        public static string clouddrive_desktop_contextmenu_releasenotes => Localize("clouddrive_desktop_contextmenu_releasenotes");

        public static string clouddrive_desktop_contextmenu_statuswindow => Localize("clouddrive_desktop_contextmenu_statuswindow");

        public static string clouddrive_desktop_contextmenu_support => Localize("clouddrive_desktop_contextmenu_support");

        public static string clouddrive_desktop_contextmenu_support_about => Localize("clouddrive_desktop_contextmenu_support_about");

        public static string clouddrive_desktop_contextmenu_support_help => Localize("clouddrive_desktop_contextmenu_support_help");

        public static string clouddrive_desktop_contextmenu_support_help_windows_gesture => Localize("clouddrive_desktop_contextmenu_support_help_windows_gesture");

        public static string clouddrive_desktop_contextmenu_support_sendfeedback => Localize("clouddrive_desktop_contextmenu_support_sendfeedback");

        public static string clouddrive_desktop_contextmenu_uploaderrored => Localize("clouddrive_desktop_contextmenu_uploaderrored");

        /// <summary>
        /// The crashfrequency title and message are read the same way as every other key. Localize
        /// has no separate route for error dialogs.
        /// </summary>
        public static string clouddrive_desktop_crashfrequency_kill_message => Localize("clouddrive_desktop_crashfrequency_kill_message");

        public static string clouddrive_desktop_crashfrequency_kill_title => Localize("clouddrive_desktop_crashfrequency_kill_title");

        /// <summary>
        /// The datetimeago keys come as eight pairs of one/many across days, hours, minutes and
        /// seconds. For 1 minute the reader would pick onemin and for 5 minutes manymins; that
        /// choice and any number inserted are made outside this class.
        /// </summary>
        public static string clouddrive_desktop_datetimeago_manydays => Localize("clouddrive_desktop_datetimeago_manydays");

        public static string clouddrive_desktop_datetimeago_manyhours => Localize("clouddrive_desktop_datetimeago_manyhours");

        public static string clouddrive_desktop_datetimeago_manymins => Localize("clouddrive_desktop_datetimeago_manymins");

        public static string clouddrive_desktop_datetimeago_manysecs => Localize("clouddrive_desktop_datetimeago_manysecs");

        public static string clouddrive_desktop_datetimeago_oneday => Localize("clouddrive_desktop_datetimeago_oneday");

        public static string clouddrive_desktop_datetimeago_onehour => Localize("clouddrive_desktop_datetimeago_onehour");

        public static string clouddrive_desktop_datetimeago_onemin => Localize("clouddrive_desktop_datetimeago_onemin");

        public static string clouddrive_desktop_datetimeago_onesec => Localize("clouddrive_desktop_datetimeago_onesec");

        /// <summary>
        /// datetimeleft mirrors datetimeago with the same eight units-and-count combinations, as
        /// separate keys. A table that has the ago set but lacks the left set shows the placeholder
        /// only for these.
        /// </summary>
        public static string clouddrive_desktop_datetimeleft_manydays => Localize("clouddrive_desktop_datetimeleft_manydays");

        public static string clouddrive_desktop_datetimeleft_manyhours => Localize("clouddrive_desktop_datetimeleft_manyhours");

        public static string clouddrive_desktop_datetimeleft_manymins => Localize("clouddrive_desktop_datetimeleft_manymins");

        public static string clouddrive_desktop_datetimeleft_manysecs => Localize("clouddrive_desktop_datetimeleft_manysecs");

        public static string clouddrive_desktop_datetimeleft_oneday => Localize("clouddrive_desktop_datetimeleft_oneday");

        public static string clouddrive_desktop_datetimeleft_onehour => Localize("clouddrive_desktop_datetimeleft_onehour");

        public static string clouddrive_desktop_datetimeleft_onemin => Localize("clouddrive_desktop_datetimeleft_onemin");

        public static string clouddrive_desktop_datetimeleft_onesec => Localize("clouddrive_desktop_datetimeleft_onesec");

        /// <summary>
        /// The dialog suppression message is one entry, with no state about which dialogs are
        /// suppressed.
        /// </summary>
        public static string clouddrive_desktop_dialog_suppression_message => Localize("clouddrive_desktop_dialog_suppression_message");

        /// <summary>
        /// enablesync, disablesync and their confirmation keys are independent lookups. Reading a
        /// confirmation text does not change any sync setting.
        /// </summary>
        public static string clouddrive_desktop_disablesync => Localize("clouddrive_desktop_disablesync");

        public static string clouddrive_desktop_disablesync_explanation => Localize("clouddrive_desktop_disablesync_explanation");

        public static string clouddrive_desktop_disablesyncconfirmation => Localize("clouddrive_desktop_disablesyncconfirmation");

        /// <summary>
        /// The displayitememptymessage keys cover download and sync with six states each (all,
        /// cancelled, completed, failed, processing, waiting) and upload with seven, adding
        /// skipped. A caller wanting a skipped text for download or sync finds no property for it
        /// here.
        /// </summary>
        public static string clouddrive_desktop_displayitememptymessage_default => Localize("clouddrive_desktop_displayitememptymessage_default");

        public static string clouddrive_desktop_displayitememptymessage_download_all => Localize("clouddrive_desktop_displayitememptymessage_download_all");

        public static string clouddrive_desktop_displayitememptymessage_download_cancelled => Localize("clouddrive_desktop_displayitememptymessage_download_cancelled");

        public static string clouddrive_desktop_displayitememptymessage_download_completed => Localize("clouddrive_desktop_displayitememptymessage_download_completed");

        public static string clouddrive_desktop_displayitememptymessage_download_failed => Localize("clouddrive_desktop_displayitememptymessage_download_failed");

        public static string clouddrive_desktop_displayitememptymessage_download_processing => Localize("clouddrive_desktop_displayitememptymessage_download_processing");

        public static string clouddrive_desktop_displayitememptymessage_download_waiting => Localize("clouddrive_desktop_displayitememptymessage_download_waiting");

        public static string clouddrive_desktop_displayitememptymessage_sync_all => Localize("clouddrive_desktop_displayitememptymessage_sync_all");

        public static string clouddrive_desktop_displayitememptymessage_sync_cancelled => Localize("clouddrive_desktop_displayitememptymessage_sync_cancelled");

        public static string clouddrive_desktop_displayitememptymessage_sync_completed => Localize("clouddrive_desktop_displayitememptymessage_sync_completed");

        public static string clouddrive_desktop_displayitememptymessage_sync_failed => Localize("clouddrive_desktop_displayitememptymessage_sync_failed");

        public static string clouddrive_desktop_displayitememptymessage_sync_processing => Localize("clouddrive_desktop_displayitememptymessage_sync_processing");

        public static string clouddrive_desktop_displayitememptymessage_sync_waiting => Localize("clouddrive_desktop_displayitememptymessage_sync_waiting");

        public static string clouddrive_desktop_displayitememptymessage_upload_all => Localize("clouddrive_desktop_displayitememptymessage_upload_all");

        public static string clouddrive_desktop_displayitememptymessage_upload_cancelled => Localize("clouddrive_desktop_displayitememptymessage_upload_cancelled");

        public static string clouddrive_desktop_displayitememptymessage_upload_completed => Localize("clouddrive_desktop_displayitememptymessage_upload_completed");

        public static string clouddrive_desktop_displayitememptymessage_upload_failed => Localize("clouddrive_desktop_displayitememptymessage_upload_failed");

        public static string clouddrive_desktop_displayitememptymessage_upload_processing => Localize("clouddrive_desktop_displayitememptymessage_upload_processing");

        /// <summary>
        /// upload_skipped is the one skipped variant in this family. Its key sits between
        /// processing and waiting, in keeping with the alphabetical order of the neighbouring keys.
        /// </summary>
        public static string clouddrive_desktop_displayitememptymessage_upload_skipped => Localize("clouddrive_desktop_displayitememptymessage_upload_skipped");

        public static string clouddrive_desktop_displayitememptymessage_upload_waiting => Localize("clouddrive_desktop_displayitememptymessage_upload_waiting");

        public static string clouddrive_desktop_done => Localize("clouddrive_desktop_done");

        public static string clouddrive_desktop_donotshowmessageagain => Localize("clouddrive_desktop_donotshowmessageagain");

        /// <summary>
        /// Read like every other key, this property's text depends on the active language only,
        /// with no check of any runtime version made here.
        /// </summary>
        public static string clouddrive_desktop_dotnet_update_information => Localize("clouddrive_desktop_dotnet_update_information");

        public static string clouddrive_desktop_download_foldername => Localize("clouddrive_desktop_download_foldername");

        /// <summary>
        /// download_statuswindow_statusignored and statusskipped have upload_statuswindow
        /// counterparts further down. The prefixes make them four separate entries.
        /// </summary>
        public static string clouddrive_desktop_download_statuswindow_statusignored => Localize("clouddrive_desktop_download_statuswindow_statusignored");

        public static string clouddrive_desktop_download_statuswindow_statusskipped => Localize("clouddrive_desktop_download_statuswindow_statusskipped");

        public static string clouddrive_desktop_dragdrop_choosefolder => Localize("clouddrive_desktop_dragdrop_choosefolder");

        public static string clouddrive_desktop_dragdrop_defaultfolder => Localize("clouddrive_desktop_dragdrop_defaultfolder");

        /// <summary>
        /// defaultfolder_path is text from the strings table, not a path Localize resolves. Any
        /// expansion into a real folder happens in the code that reads it.
        /// </summary>
        public static string clouddrive_desktop_dragdrop_defaultfolder_path => Localize("clouddrive_desktop_dragdrop_defaultfolder_path");

        public static string clouddrive_desktop_dragdrop_scanningfiles => Localize("clouddrive_desktop_dragdrop_scanningfiles");

        public static string clouddrive_desktop_dragdrop_title => Localize("clouddrive_desktop_dragdrop_title");

        public static string clouddrive_desktop_drivewindow_dragdropoverlay => Localize("clouddrive_desktop_drivewindow_dragdropoverlay");

        public static string clouddrive_desktop_enablesync => Localize("clouddrive_desktop_enablesync");

        public static string clouddrive_desktop_enablesyncconfirmation => Localize("clouddrive_desktop_enablesyncconfirmation");

        public static string clouddrive_desktop_enablesyncconfirmationextrainfo => Localize("clouddrive_desktop_enablesyncconfirmationextrainfo");

        /// <summary>
        /// The errorbannerview keys include singular and plural upload-error texts. Which one is
        /// shown for a count such as 1 or 3 is decided by the reader.
        /// </summary>
        public static string clouddrive_desktop_errorbannerview_showerrorwindow => Localize("clouddrive_desktop_errorbannerview_showerrorwindow");

        public static string clouddrive_desktop_errorbannerview_uploaderror => Localize("clouddrive_desktop_errorbannerview_uploaderror");

        public static string clouddrive_desktop_errorbannerview_uploaderrorplural => Localize("clouddrive_desktop_errorbannerview_uploaderrorplural");

        public static string clouddrive_desktop_errorwindow_dismiss => Localize("clouddrive_desktop_errorwindow_dismiss");

        public static string clouddrive_desktop_errorwindow_notfounderrorcta => Localize("clouddrive_desktop_errorwindow_notfounderrorcta");

        public static string clouddrive_desktop_errorwindow_overquotaerrorcta => Localize("clouddrive_desktop_errorwindow_overquotaerrorcta");

        /// <summary>
        /// sizeformat and titleformat are returned as stored, so their arguments must be supplied
        /// wherever they are formatted.
        /// </summary>
        public static string clouddrive_desktop_errorwindow_sizeformat => Localize("clouddrive_desktop_errorwindow_sizeformat");

        public static string clouddrive_desktop_errorwindow_titleformat => Localize("clouddrive_desktop_errorwindow_titleformat");

        public static string clouddrive_desktop_failedsyncitemswindow_retry => Localize("clouddrive_desktop_failedsyncitemswindow_retry");

        public static string clouddrive_desktop_failedsyncitemswindow_title => Localize("clouddrive_desktop_failedsyncitemswindow_title");

        /// <summary>
        /// The five feedback category keys are labels only, returned in whatever order the caller
        /// reads them.
        /// </summary>
        public static string clouddrive_desktop_feedback_category_downloading => Localize("clouddrive_desktop_feedback_category_downloading");

        public static string clouddrive_desktop_feedback_category_ideas_or_feedback => Localize("clouddrive_desktop_feedback_category_ideas_or_feedback");

        public static string clouddrive_desktop_feedback_category_other => Localize("clouddrive_desktop_feedback_category_other");

        public static string clouddrive_desktop_feedback_category_signingin => Localize("clouddrive_desktop_feedback_category_signingin");

        public static string clouddrive_desktop_feedback_category_uploading => Localize("clouddrive_desktop_feedback_category_uploading");

        /// <summary>
        /// The filenameconflict overlay has singular and plural forms of body, title and the
        /// save-as-new button. Localize chooses none of them by count.
        /// </summary>
        public static string clouddrive_desktop_filenameconflict_overlayview_body => Localize("clouddrive_desktop_filenameconflict_overlayview_body");

        public static string clouddrive_desktop_filenameconflict_overlayview_body_plural => Localize("clouddrive_desktop_filenameconflict_overlayview_body_plural");

        public static string clouddrive_desktop_filenameconflict_overlayview_donotaskagain_checkbox_text => Localize("clouddrive_desktop_filenameconflict_overlayview_donotaskagain_checkbox_text");

        public static string clouddrive_desktop_filenameconflict_overlayview_ignore_button_text => Localize("clouddrive_desktop_filenameconflict_overlayview_ignore_button_text");

        public static string clouddrive_desktop_filenameconflict_overlayview_replace_button_text => Localize("clouddrive_desktop_filenameconflict_overlayview_replace_button_text");

        public static string clouddrive_desktop_filenameconflict_overlayview_saveasnew_button_text => Localize("clouddrive_desktop_filenameconflict_overlayview_saveasnew_button_text");

        public static string clouddrive_desktop_filenameconflict_overlayview_saveasnew_button_text_plural => Localize("clouddrive_desktop_filenameconflict_overlayview_saveasnew_button_text_plural");

        public static string clouddrive_desktop_filenameconflict_overlayview_title => Localize("clouddrive_desktop_filenameconflict_overlayview_title");

        public static string clouddrive_desktop_filenameconflict_overlayview_title_plural => Localize("clouddrive_desktop_filenameconflict_overlayview_title_plural");

        /// <summary>
        /// The toast title, body and button are three separate keys, all read through the same
        /// language route.
        /// </summary>
        public static string clouddrive_desktop_filenameconflict_toast => Localize("clouddrive_desktop_filenameconflict_toast");

        public static string clouddrive_desktop_filenameconflict_toast_button => Localize("clouddrive_desktop_filenameconflict_toast_button");

        public static string clouddrive_desktop_filenameconflict_toast_title => Localize("clouddrive_desktop_filenameconflict_toast_title");

        /// <summary>
        /// Looked up once per read like its neighbours. Localize checks no folder and the result
        /// does not vary with disk state.
        /// </summary>
        public static string clouddrive_desktop_folder_not_present_warning => Localize("clouddrive_desktop_folder_not_present_warning");

        public static string clouddrive_desktop_folderselectview_choose_folders => Localize("clouddrive_desktop_folderselectview_choose_folders");

        public static string clouddrive_desktop_folderselectview_choose_folders_description => Localize("clouddrive_desktop_folderselectview_choose_folders_description");

        public static string clouddrive_desktop_folderselectview_choose_folders_later => Localize("clouddrive_desktop_folderselectview_choose_folders_later");

        /// <summary>
        /// The folderselectview plan keys come as with-plan and without-plan variants. Picking one
        /// needs knowledge of the account that this class does not have.
        /// </summary>
        public static string clouddrive_desktop_folderselectview_limited_withoutplan => Localize("clouddrive_desktop_folderselectview_limited_withoutplan");

        public static string clouddrive_desktop_folderselectview_limited_withplan => Localize("clouddrive_desktop_folderselectview_limited_withplan");

        public static string clouddrive_desktop_folderselectview_startupload => Localize("clouddrive_desktop_folderselectview_startupload");

        public static string clouddrive_desktop_folderselectview_unlimitedeverything => Localize("clouddrive_desktop_folderselectview_unlimitedeverything");

        public static string clouddrive_desktop_folderselectview_unlimitedphotos_withoutplan => Localize("clouddrive_desktop_folderselectview_unlimitedphotos_withoutplan");

        public static string clouddrive_desktop_folderselectview_unlimitedphotos_withplan => Localize("clouddrive_desktop_folderselectview_unlimitedphotos_withplan");

        public static string clouddrive_desktop_folderselectview_yourplan => Localize("clouddrive_desktop_folderselectview_yourplan");

        /// <summary>
        /// The ftuewindow_bulkdownload keys are independent lookups. Six of them form this group,
        /// and each needs its own entry per language.
        /// </summary>
        public static string clouddrive_desktop_ftuewindow_bulkdownload_continue_to_upload => Localize("clouddrive_desktop_ftuewindow_bulkdownload_continue_to_upload");

        public static string clouddrive_desktop_ftuewindow_bulkdownload_deprecation_message_one => Localize("clouddrive_desktop_ftuewindow_bulkdownload_deprecation_message_one");

        public static string clouddrive_desktop_ftuewindow_bulkdownload_deprecation_message_two => Localize("clouddrive_desktop_ftuewindow_bulkdownload_deprecation_message_two");

        public static string clouddrive_desktop_ftuewindow_bulkdownload_download_folders => Localize("clouddrive_desktop_ftuewindow_bulkdownload_download_folders");

        public static string clouddrive_desktop_ftuewindow_bulkdownload_header => Localize("clouddrive_desktop_ftuewindow_bulkdownload_header");

        public static string clouddrive_desktop_ftuewindow_bulkdownload_learn_more_about_amazon_drive => Localize("clouddrive_desktop_ftuewindow_bulkdownload_learn_more_about_amazon_drive");

        /// <summary>
        /// In this group the configureanyfolderspage keys sit among the configuredefaultfolderspage
        /// ones, so the keys are not strictly alphabetical here. Finding a key means searching by
        /// name.
        /// </summary>
        public static string clouddrive_desktop_ftuewindow_configuredefaultfolderspage_back => Localize("clouddrive_desktop_ftuewindow_configuredefaultfolderspage_back");

        public static string clouddrive_desktop_ftuewindow_configuredefaultfolderspage_done => Localize("clouddrive_desktop_ftuewindow_configuredefaultfolderspage_done");

        public static string clouddrive_desktop_ftuewindow_configuredefaultfolderspage_header => Localize("clouddrive_desktop_ftuewindow_configuredefaultfolderspage_header");

        public static string clouddrive_desktop_ftuewindow_configureanyfolderspage_header => Localize("clouddrive_desktop_ftuewindow_configureanyfolderspage_header");

        public static string clouddrive_desktop_ftuewindow_configuredefaultfolderspage_nonprime_info => Localize("clouddrive_desktop_ftuewindow_configuredefaultfolderspage_nonprime_info");

        public static string clouddrive_desktop_ftuewindow_configuredefaultfolderspage_prime_info => Localize("clouddrive_desktop_ftuewindow_configuredefaultfolderspage_prime_info");

        public static string clouddrive_desktop_ftuewindow_configuredefaultfolderspage_subheader => Localize("clouddrive_desktop_ftuewindow_configuredefaultfolderspage_subheader");

        /// <summary>
        /// The subheader has _windows and _mac variants as separate keys, with no platform check in
        /// Localize.
        /// </summary>
        public static string clouddrive_desktop_ftuewindow_configureanyfolderspage_subheader_windows => Localize("clouddrive_desktop_ftuewindow_configureanyfolderspage_subheader_windows");

        public static string clouddrive_desktop_ftuewindow_configureanyfolderspage_subheader_mac => Localize("clouddrive_desktop_ftuewindow_configureanyfolderspage_subheader_mac");

        public static string clouddrive_desktop_ftuewindow_configureanyfolderspage_nofoldersselected => Localize("clouddrive_desktop_ftuewindow_configureanyfolderspage_nofoldersselected");

        public static string clouddrive_desktop_ftuewindow_configureanyfolderspage_addmorefolders => Localize("clouddrive_desktop_ftuewindow_configureanyfolderspage_addmorefolders");

        /// <summary>
        /// The connect button and the two connect parts each need their own entry. A language table
        /// missing part 2 shows the placeholder only in that slot.
        /// </summary>
        public static string clouddrive_desktop_ftuewindow_connect_button => Localize("clouddrive_desktop_ftuewindow_connect_button");

        public static string clouddrive_desktop_ftuewindow_connectpart1_content => Localize("clouddrive_desktop_ftuewindow_connectpart1_content");

        public static string clouddrive_desktop_ftuewindow_connectpart1_header => Localize("clouddrive_desktop_ftuewindow_connectpart1_header");

        public static string clouddrive_desktop_ftuewindow_connectpart2_content => Localize("clouddrive_desktop_ftuewindow_connectpart2_content");

        public static string clouddrive_desktop_ftuewindow_connectpart2_header => Localize("clouddrive_desktop_ftuewindow_connectpart2_header");

        public static string clouddrive_desktop_ftuewindow_getstarted_configuredefaultfolderspage_header => Localize("clouddrive_desktop_ftuewindow_getstarted_configuredefaultfolderspage_header");

        public static string clouddrive_desktop_ftuewindow_getstarted_configuredefaultfolderspage_subheader => Localize("clouddrive_desktop_ftuewindow_getstarted_configuredefaultfolderspage_subheader");

        public static string clouddrive_desktop_ftuewindow_header => Localize("clouddrive_desktop_ftuewindow_header");

        public static string clouddrive_desktop_ftuewindow_print_button => Localize("clouddrive_desktop_ftuewindow_print_button");

        public static string clouddrive_desktop_ftuewindow_print_content => Localize("clouddrive_desktop_ftuewindow_print_content");

        public static string clouddrive_desktop_ftuewindow_print_header => Localize("clouddrive_desktop_ftuewindow_print_header");

        public static string clouddrive_desktop_ftuewindow_protect_button => Localize("clouddrive_desktop_ftuewindow_protect_button");

        public static string clouddrive_desktop_ftuewindow_protect_content => Localize("clouddrive_desktop_ftuewindow_protect_content");

        public static string clouddrive_desktop_ftuewindow_protect_header => Localize("clouddrive_desktop_ftuewindow_protect_header");

        /// <summary>
        /// The quicktour heading and its items are five lookups; the order they appear on screen is
        /// set by the caller, not by property order.
        /// </summary>
        public static string clouddrive_desktop_ftuewindow_quicktour => Localize("clouddrive_desktop_ftuewindow_quicktour");

        public static string clouddrive_desktop_ftuewindow_quicktour_backupandrestore => Localize("clouddrive_desktop_ftuewindow_quicktour_backupandrestore");

        public static string clouddrive_desktop_ftuewindow_quicktour_header => Localize("clouddrive_desktop_ftuewindow_quicktour_header");

        public static string clouddrive_desktop_ftuewindow_quicktour_scheduledbackup => Localize("clouddrive_desktop_ftuewindow_quicktour_scheduledbackup");

        public static string clouddrive_desktop_ftuewindow_quicktour_yourprofile => Localize("clouddrive_desktop_ftuewindow_quicktour_yourprofile");

        public static string clouddrive_desktop_ftuewindow_title => Localize("clouddrive_desktop_ftuewindow_title");

        /// <summary>
        /// The welcomepage keys follow the same pattern as their neighbours: each read is one table
        /// lookup and returns text as stored.
        /// </summary>
        public static string clouddrive_desktop_ftuewindow_welcomepage_bulkdownload => Localize("clouddrive_desktop_ftuewindow_welcomepage_bulkdownload");

        public static string clouddrive_desktop_ftuewindow_welcomepage_header => Localize("clouddrive_desktop_ftuewindow_welcomepage_header");

        public static string clouddrive_desktop_ftuewindow_welcomepage_learnmore => Localize("clouddrive_desktop_ftuewindow_welcomepage_learnmore");

        public static string clouddrive_desktop_ftuewindow_welcomepage_message_one => Localize("clouddrive_desktop_ftuewindow_welcomepage_message_one");

        public static string clouddrive_desktop_ftuewindow_welcomepage_message_two => Localize("clouddrive_desktop_ftuewindow_welcomepage_message_two");

        public static string clouddrive_desktop_ftuewindow_welcomepage_next => Localize("clouddrive_desktop_ftuewindow_welcomepage_next");

        public static string clouddrive_desktop_ftuewindow_welcomepage_skipsetup => Localize("clouddrive_desktop_ftuewindow_welcomepage_skipsetup");

        /// <summary>
        /// The endpoints error title and message are separate reads. Together they make two
        /// lookups, with no combined dialog text.
        /// </summary>
        public static string clouddrive_desktop_getendpointserror_message => Localize("clouddrive_desktop_getendpointserror_message");

        public static string clouddrive_desktop_getendpointserror_title => Localize("clouddrive_desktop_getendpointserror_title");

        public static string clouddrive_desktop_gigabytes => Localize("clouddrive_desktop_gigabytes");

        /// <summary>
        /// The globaltoggle paused and unpaused texts are a pair. Localize keeps no paused state,
        /// so reading the right one depends on state held elsewhere.
        /// </summary>
        public static string clouddrive_desktop_globaltoggle_all_activity_paused => Localize("clouddrive_desktop_globaltoggle_all_activity_paused");

        public static string clouddrive_desktop_globaltoggle_all_activity_unpaused => Localize("clouddrive_desktop_globaltoggle_all_activity_unpaused");

        /// <summary>
        /// The hometab keys include a message toast and a toast under separate names, each with its
        /// own entry.
        /// </summary>
        public static string clouddrive_desktop_hometab_emptystate_welcometitle => Localize("clouddrive_desktop_hometab_emptystate_welcometitle");

        public static string clouddrive_desktop_hometab_uploadstarted_backupcreatedmessage => Localize("clouddrive_desktop_hometab_uploadstarted_backupcreatedmessage");

        public static string clouddrive_desktop_hometab_uploadstarted_messagetoast => Localize("clouddrive_desktop_hometab_uploadstarted_messagetoast");

        public static string clouddrive_desktop_hometab_uploadstarted_toast => Localize("clouddrive_desktop_hometab_uploadstarted_toast");

        public static string clouddrive_desktop_i_understand => Localize("clouddrive_desktop_i_understand");

        /// <summary>
        /// The iosdedupeprompt tooltip, header and information texts are three independent keys.
        /// </summary>
        public static string clouddrive_desktop_iosdedupeprompt_backupitem_tooltip => Localize("clouddrive_desktop_iosdedupeprompt_backupitem_tooltip");

        public static string clouddrive_desktop_iosdedupeprompt_header => Localize("clouddrive_desktop_iosdedupeprompt_header");

        public static string clouddrive_desktop_iosdedupeprompt_information => Localize("clouddrive_desktop_iosdedupeprompt_information");

        /// <summary>
        /// keep, kill_info and kill_message are unrelated short keys that sit together only because
        /// of alphabetical order.
        /// </summary>
        public static string clouddrive_desktop_keep => Localize("clouddrive_desktop_keep");

        public static string clouddrive_desktop_kill_info => Localize("clouddrive_desktop_kill_info");

        public static string clouddrive_desktop_kill_message => Localize("clouddrive_desktop_kill_message");

        public static string clouddrive_desktop_kilobytes => Localize("clouddrive_desktop_kilobytes");

        /// <summary>
        /// The locked account title and subtitle are read individually on every access, through
        /// whichever of the three routes the current override selects.
        /// </summary>
        public static string clouddrive_desktop_lockedaccount_subtitle => Localize("clouddrive_desktop_lockedaccount_subtitle");

        public static string clouddrive_desktop_lockedaccount_title => Localize("clouddrive_desktop_lockedaccount_title");

        /// <summary>
        /// The login_marketing header keys carry a plain name and three numbered ones. Each number
        /// is part of its key, so the reader picks them by name.
        /// </summary>
        public static string clouddrive_desktop_login_back_button => Localize("clouddrive_desktop_login_back_button");

        public static string clouddrive_desktop_login_marketing_header => Localize("clouddrive_desktop_login_marketing_header");

        public static string clouddrive_desktop_login_marketing_header1 => Localize("clouddrive_desktop_login_marketing_header1");

        public static string clouddrive_desktop_login_marketing_header2 => Localize("clouddrive_desktop_login_marketing_header2");

        public static string clouddrive_desktop_login_marketing_header3 => Localize("clouddrive_desktop_login_marketing_header3");

        public static string clouddrive_desktop_login_ui_no_network_description => Localize("clouddrive_desktop_login_ui_no_network_description");

        public static string clouddrive_desktop_login_ui_no_network_heading => Localize("clouddrive_desktop_login_ui_no_network_heading");

        public static string clouddrive_desktop_login_ui_retry_button => Localize("clouddrive_desktop_login_ui_retry_button");

        /// <summary>
        /// The mac_ prefix and the mixed-case tail are all part of the key. It is found only in a
        /// table with this exact spelling, and Localize performs no platform check.
        /// </summary>
        public static string clouddrive_desktop_mac_NSPhotoLibraryUsageDescription => Localize("clouddrive_desktop_mac_NSPhotoLibraryUsageDescription");

        public static string clouddrive_desktop_mac_notification_statuswindowclosedfirsttime_message => Localize("clouddrive_desktop_mac_notification_statuswindowclosedfirsttime_message");

        public static string clouddrive_desktop_mac_onboard_noautosave_confirmation_body => Localize("clouddrive_desktop_mac_onboard_noautosave_confirmation_body");

        public static string clouddrive_desktop_mac_onboard_noautosave_select_disclaimer => Localize("clouddrive_desktop_mac_onboard_noautosave_select_disclaimer");

        /// <summary>
        /// The mac quit text and the Windows exit text higher up are separate keys, both reachable
        /// on any platform through this class.
        /// </summary>
        public static string clouddrive_desktop_mac_quit => Localize("clouddrive_desktop_mac_quit");

        public static string clouddrive_desktop_mac_unsupported_osversion_message => Localize("clouddrive_desktop_mac_unsupported_osversion_message");

        /// <summary>
        /// The four mediaimport keys are folder and action labels. No folder is created or located
        /// here.
        /// </summary>
        public static string clouddrive_desktop_mediaimport_autoplayaction => Localize("clouddrive_desktop_mediaimport_autoplayaction");

        public static string clouddrive_desktop_mediaimport_desktopfolder => Localize("clouddrive_desktop_mediaimport_desktopfolder");

        public static string clouddrive_desktop_mediaimport_mediaimportfolder => Localize("clouddrive_desktop_mediaimport_mediaimportfolder");

        public static string clouddrive_desktop_mediaimport_picturesfolder => Localize("clouddrive_desktop_mediaimport_picturesfolder");

        public static string clouddrive_desktop_megabytes => Localize("clouddrive_desktop_megabytes");

        /// <summary>
        /// The menu_ keys are labels for standard menu commands. Each read returns the active
        /// language's text, which lets a menu rebuilt after an override change pick up new text as
        /// long as the cache has not been filled yet.
        /// </summary>
        public static string clouddrive_desktop_menu_closewindow => Localize("clouddrive_desktop_menu_closewindow");

        public static string clouddrive_desktop_menu_copy => Localize("clouddrive_desktop_menu_copy");

        public static string clouddrive_desktop_menu_cut => Localize("clouddrive_desktop_menu_cut");

        public static string clouddrive_desktop_menu_edit => Localize("clouddrive_desktop_menu_edit");

        public static string clouddrive_desktop_menu_forcereload => Localize("clouddrive_desktop_menu_forcereload");

        public static string clouddrive_desktop_menu_front => Localize("clouddrive_desktop_menu_front");

        public static string clouddrive_desktop_menu_hide => Localize("clouddrive_desktop_menu_hide");

        public static string clouddrive_desktop_menu_hideothers => Localize("clouddrive_desktop_menu_hideothers");

        public static string clouddrive_desktop_menu_minimize => Localize("clouddrive_desktop_menu_minimize");

        public static string clouddrive_desktop_menu_paste => Localize("clouddrive_desktop_menu_paste");

        public static string clouddrive_desktop_menu_redo => Localize("clouddrive_desktop_menu_redo");

        public static string clouddrive_desktop_menu_reload => Localize("clouddrive_desktop_menu_reload");

        public static string clouddrive_desktop_menu_resetzoom => Localize("clouddrive_desktop_menu_resetzoom");

        public static string clouddrive_desktop_menu_selectall => Localize("clouddrive_desktop_menu_selectall");

        public static string clouddrive_desktop_menu_services => Localize("clouddrive_desktop_menu_services");

        public static string clouddrive_desktop_menu_togglefullscreen => Localize("clouddrive_desktop_menu_togglefullscreen");

        public static string clouddrive_desktop_menu_undo => Localize("clouddrive_desktop_menu_undo");

        public static string clouddrive_desktop_menu_unhide => Localize("clouddrive_desktop_menu_unhide");

        public static string clouddrive_desktop_menu_window => Localize("clouddrive_desktop_menu_window");

        public static string clouddrive_desktop_menu_zoom => Localize("clouddrive_desktop_menu_zoom");

        public static string clouddrive_desktop_menu_zoomin => Localize("clouddrive_desktop_menu_zoomin");

        public static string clouddrive_desktop_menu_zoomout => Localize("clouddrive_desktop_menu_zoomout");

        /// <summary>
        /// The navigationMenu keys keep their capital M, and one of them carries the spelling
        /// setttings. Each key is matched character for character, so the table entries must be
        /// written exactly the same way.
        /// </summary>
        public static string clouddrive_desktop_navigationMenu_backup => Localize("clouddrive_desktop_navigationMenu_backup");

        public static string clouddrive_desktop_navigationMenu_download => Localize("clouddrive_desktop_navigationMenu_download");

        public static string clouddrive_desktop_navigationMenu_home => Localize("clouddrive_desktop_navigationMenu_home");

        public static string clouddrive_desktop_navigationMenu_setttings => Localize("clouddrive_desktop_navigationMenu_setttings");

        public static string clouddrive_desktop_navigationMenu_smartscan => Localize("clouddrive_desktop_navigationMenu_smartscan");

        public static string clouddrive_desktop_navigationMenu_sync => Localize("clouddrive_desktop_navigationMenu_sync");

        /// <summary>
        /// no and yes are read separately. A yes/no dialog makes two lookups, one for each button.
        /// </summary>
        public static string clouddrive_desktop_no => Localize("clouddrive_desktop_no");

        public static string clouddrive_desktop_no_photos_or_videos_found => Localize("clouddrive_desktop_no_photos_or_videos_found");

        public static string clouddrive_desktop_no_preview_available => Localize("clouddrive_desktop_no_preview_available");

        public static string clouddrive_desktop_none => Localize("clouddrive_desktop_none");

        /// <summary>
        /// The notification_ group splits each notification into title, message and button keys. A
        /// complete notification needs all of its parts present in the active table.
        /// </summary>
        public static string clouddrive_desktop_notification_campaignwindow_button => Localize("clouddrive_desktop_notification_campaignwindow_button");

        public static string clouddrive_desktop_notification_campaignwindow_message => Localize("clouddrive_desktop_notification_campaignwindow_message");

        public static string clouddrive_desktop_notification_campaignwindow_title => Localize("clouddrive_desktop_notification_campaignwindow_title");

        public static string clouddrive_desktop_notification_delete_button => Localize("clouddrive_desktop_notification_delete_button");

        public static string clouddrive_desktop_notification_dragdrop_message => Localize("clouddrive_desktop_notification_dragdrop_message");

        public static string clouddrive_desktop_notification_dragdrop_title => Localize("clouddrive_desktop_notification_dragdrop_title");

        public static string clouddrive_desktop_notification_mediaimport_button => Localize("clouddrive_desktop_notification_mediaimport_button");

        public static string clouddrive_desktop_notification_mediaimport_message => Localize("clouddrive_desktop_notification_mediaimport_message");

        public static string clouddrive_desktop_notification_mediaimport_title => Localize("clouddrive_desktop_notification_mediaimport_title");

        /// <summary>
        /// The overquota notifications come in freetier and unlimitedphotos variants, each with
        /// three keys. Choosing a variant depends on the account, which this class does not see.
        /// </summary>
        public static string clouddrive_desktop_notification_overquota_freetier_button => Localize("clouddrive_desktop_notification_overquota_freetier_button");

        public static string clouddrive_desktop_notification_overquota_freetier_message => Localize("clouddrive_desktop_notification_overquota_freetier_message");

        public static string clouddrive_desktop_notification_overquota_freetier_title => Localize("clouddrive_desktop_notification_overquota_freetier_title");

        public static string clouddrive_desktop_notification_overquota_unlimitedphotos_button => Localize("clouddrive_desktop_notification_overquota_unlimitedphotos_button");

        public static string clouddrive_desktop_notification_overquota_unlimitedphotos_message => Localize("clouddrive_desktop_notification_overquota_unlimitedphotos_message");

        public static string clouddrive_desktop_notification_overquota_unlimitedphotos_title => Localize("clouddrive_desktop_notification_overquota_unlimitedphotos_title");

        public static string clouddrive_desktop_notification_statuswindowclosedfirsttime_title => Localize("clouddrive_desktop_notification_statuswindowclosedfirsttime_title");

        /// <summary>
        /// syncmassdeletes has both a message and a shortmessage key, two separate entries for the
        /// same event.
        /// </summary>
        public static string clouddrive_desktop_notification_syncmassdeletes_button => Localize("clouddrive_desktop_notification_syncmassdeletes_button");

        public static string clouddrive_desktop_notification_syncmassdeletes_message => Localize("clouddrive_desktop_notification_syncmassdeletes_message");

        public static string clouddrive_desktop_notification_syncmassdeletes_shortmessage => Localize("clouddrive_desktop_notification_syncmassdeletes_shortmessage");

        public static string clouddrive_desktop_notification_syncmassdeletes_title => Localize("clouddrive_desktop_notification_syncmassdeletes_title");

        /// <summary>
        /// syncupdate has both a button and an otherbutton key, each a separate lookup returned as
        /// stored.
        /// </summary>
        public static string clouddrive_desktop_notification_syncupdate_button => Localize("clouddrive_desktop_notification_syncupdate_button");

        public static string clouddrive_desktop_notification_syncupdate_message => Localize("clouddrive_desktop_notification_syncupdate_message");

        public static string clouddrive_desktop_notification_syncupdate_otherbutton => Localize("clouddrive_desktop_notification_syncupdate_otherbutton");

        public static string clouddrive_desktop_notification_syncupdate_title => Localize("clouddrive_desktop_notification_syncupdate_title");

        public static string clouddrive_desktop_notification_trialexpired_button => Localize("clouddrive_desktop_notification_trialexpired_button");

        public static string clouddrive_desktop_notification_trialexpired_message => Localize("clouddrive_desktop_notification_trialexpired_message");

        public static string clouddrive_desktop_notification_trialexpired_title => Localize("clouddrive_desktop_notification_trialexpired_title");

        public static string clouddrive_desktop_notification_update_button => Localize("clouddrive_desktop_notification_update_button");

        public static string clouddrive_desktop_notification_update_message => Localize("clouddrive_desktop_notification_update_message");

        public static string clouddrive_desktop_notification_update_title => Localize("clouddrive_desktop_notification_update_title");

        public static string clouddrive_desktop_notification_window_title => Localize("clouddrive_desktop_notification_window_title");

        /// <summary>
        /// The onboarding_ group spans many screens. All of its keys go through the same three
        /// routes, so a supported override whose table lacks onboarding entries shows placeholders
        /// throughout onboarding only.
        /// </summary>
        public static string clouddrive_desktop_onboarding_allmode_setupcomplete_backupsettings => Localize("clouddrive_desktop_onboarding_allmode_setupcomplete_backupsettings");

        public static string clouddrive_desktop_onboarding_allmode_setupcomplete_openamazondriveweb => Localize("clouddrive_desktop_onboarding_allmode_setupcomplete_openamazondriveweb");

        public static string clouddrive_desktop_onboarding_allmode_setupcomplete_opensyncfolder => Localize("clouddrive_desktop_onboarding_allmode_setupcomplete_opensyncfolder");

        public static string clouddrive_desktop_onboarding_allmode_setupcomplete_otheroptions => Localize("clouddrive_desktop_onboarding_allmode_setupcomplete_otheroptions");

        public static string clouddrive_desktop_onboarding_backupmode_setupcomplete_backupsettings => Localize("clouddrive_desktop_onboarding_backupmode_setupcomplete_backupsettings");

        public static string clouddrive_desktop_onboarding_backupmode_setupcomplete_openamazondriveweb => Localize("clouddrive_desktop_onboarding_backupmode_setupcomplete_openamazondriveweb");

        public static string clouddrive_desktop_onboarding_backupmode_setupcomplete_otheroptions => Localize("clouddrive_desktop_onboarding_backupmode_setupcomplete_otheroptions");

        public static string clouddrive_desktop_onboarding_choosefolders_button => Localize("clouddrive_desktop_onboarding_choosefolders_button");

        public static string clouddrive_desktop_onboarding_customizesync_header => Localize("clouddrive_desktop_onboarding_customizesync_header");

        /// <summary>
        /// info_1 ends in a number that is part of the key itself, not an index Localize
        /// interprets.
        /// </summary>
        public static string clouddrive_desktop_onboarding_customizesync_info_1 => Localize("clouddrive_desktop_onboarding_customizesync_info_1");

        public static string clouddrive_desktop_onboarding_education_schedules_info => Localize("clouddrive_desktop_onboarding_education_schedules_info");

        public static string clouddrive_desktop_onboarding_education_schedules_subtitle => Localize("clouddrive_desktop_onboarding_education_schedules_subtitle");

        public static string clouddrive_desktop_onboarding_education_schedules_title => Localize("clouddrive_desktop_onboarding_education_schedules_title");

        public static string clouddrive_desktop_onboarding_education_sync_info => Localize("clouddrive_desktop_onboarding_education_sync_info");

        public static string clouddrive_desktop_onboarding_education_sync_subtitle => Localize("clouddrive_desktop_onboarding_education_sync_subtitle");

        public static string clouddrive_desktop_onboarding_education_sync_title => Localize("clouddrive_desktop_onboarding_education_sync_title");

        public static string clouddrive_desktop_onboarding_education_title => Localize("clouddrive_desktop_onboarding_education_title");

        public static string clouddrive_desktop_onboarding_failedheader => Localize("clouddrive_desktop_onboarding_failedheader");

        public static string clouddrive_desktop_onboarding_failedmessage => Localize("clouddrive_desktop_onboarding_failedmessage");

        /// <summary>
        /// The folderconflict keys give a header, message and two button texts. Localize returns
        /// each independently.
        /// </summary>
        public static string clouddrive_desktop_onboarding_folderconflict_continuebutton => Localize("clouddrive_desktop_onboarding_folderconflict_continuebutton");

        public static string clouddrive_desktop_onboarding_folderconflict_folderdialogheader => Localize("clouddrive_desktop_onboarding_folderconflict_folderdialogheader");

        public static string clouddrive_desktop_onboarding_folderconflict_selectlocationbutton => Localize("clouddrive_desktop_onboarding_folderconflict_selectlocationbutton");

        public static string clouddrive_desktop_onboarding_folderconflict_warningheader => Localize("clouddrive_desktop_onboarding_folderconflict_warningheader");

        public static string clouddrive_desktop_onboarding_folderconflict_warningmessage => Localize("clouddrive_desktop_onboarding_folderconflict_warningmessage");

        public static string clouddrive_desktop_onboarding_foldernotallowed_warningmessage => Localize("clouddrive_desktop_onboarding_foldernotallowed_warningmessage");

        public static string clouddrive_desktop_onboarding_getstarted_button => Localize("clouddrive_desktop_onboarding_getstarted_button");

        public static string clouddrive_desktop_onboarding_invalidsyncfolder_header => Localize("clouddrive_desktop_onboarding_invalidsyncfolder_header");

        public static string clouddrive_desktop_onboarding_invalidsyncfolder_message => Localize("clouddrive_desktop_onboarding_invalidsyncfolder_message");

        public static string clouddrive_desktop_onboarding_next => Localize("clouddrive_desktop_onboarding_next");

        public static string clouddrive_desktop_onboarding_next_button => Localize("clouddrive_desktop_onboarding_next_button");

        public static string clouddrive_desktop_onboarding_notnow_button => Localize("clouddrive_desktop_onboarding_notnow_button");

        public static string clouddrive_desktop_onboarding_openstatuswindowicon_info => Localize("clouddrive_desktop_onboarding_openstatuswindowicon_info");

        public static string clouddrive_desktop_onboarding_opensyncfoldericon_info => Localize("clouddrive_desktop_onboarding_opensyncfoldericon_info");

        public static string clouddrive_desktop_onboarding_openwebsiteicon_info => Localize("clouddrive_desktop_onboarding_openwebsiteicon_info");

        public static string clouddrive_desktop_onboarding_overflowmenu_info => Localize("clouddrive_desktop_onboarding_overflowmenu_info");

        public static string clouddrive_desktop_onboarding_setupautosave_moreinfo => Localize("clouddrive_desktop_onboarding_setupautosave_moreinfo");

        public static string clouddrive_desktop_onboarding_setupautosave_quicksetup => Localize("clouddrive_desktop_onboarding_setupautosave_quicksetup");

        /// <summary>
        /// select_items_count and select_one_item pair plural and singular. The count that decides
        /// between them, and any number inserted, come from the reader.
        /// </summary>
        public static string clouddrive_desktop_onboarding_setupautosave_select_items_count => Localize("clouddrive_desktop_onboarding_setupautosave_select_items_count");

        public static string clouddrive_desktop_onboarding_setupautosave_select_one_item => Localize("clouddrive_desktop_onboarding_setupautosave_select_one_item");

        public static string clouddrive_desktop_onboarding_setupautosave_subtitle => Localize("clouddrive_desktop_onboarding_setupautosave_subtitle");

        /// <summary>
        /// The _newinstall variants of subtitle and title sit beside the plain ones. Which pair is
        /// read is decided outside this class.
        /// </summary>
        public static string clouddrive_desktop_onboarding_setupautosave_subtitle_newinstall => Localize("clouddrive_desktop_onboarding_setupautosave_subtitle_newinstall");

        public static string clouddrive_desktop_onboarding_setupautosave_title => Localize("clouddrive_desktop_onboarding_setupautosave_title");

        public static string clouddrive_desktop_onboarding_setupautosave_title_newinstall => Localize("clouddrive_desktop_onboarding_setupautosave_title_newinstall");

        public static string clouddrive_desktop_onboarding_setupcomplete_title => Localize("clouddrive_desktop_onboarding_setupcomplete_title");

        /// <summary>
        /// The setupsync keys cover choosing Amazon Drive folders and a sync folder, each with a
        /// button and title key, plus other labels. All are plain lookups.
        /// </summary>
        public static string clouddrive_desktop_onboarding_setupsync_choose_amazondrive_folders_button => Localize("clouddrive_desktop_onboarding_setupsync_choose_amazondrive_folders_button");

        public static string clouddrive_desktop_onboarding_setupsync_choose_amazondrive_folders_title => Localize("clouddrive_desktop_onboarding_setupsync_choose_amazondrive_folders_title");

        public static string clouddrive_desktop_onboarding_setupsync_choose_sync_folder_button => Localize("clouddrive_desktop_onboarding_setupsync_choose_sync_folder_button");

        public static string clouddrive_desktop_onboarding_setupsync_choose_sync_folder_title => Localize("clouddrive_desktop_onboarding_setupsync_choose_sync_folder_title");

        public static string clouddrive_desktop_onboarding_setupsync_enablesync_checkbox_title => Localize("clouddrive_desktop_onboarding_setupsync_enablesync_checkbox_title");

        public static string clouddrive_desktop_onboarding_setupsync_learnmorelink => Localize("clouddrive_desktop_onboarding_setupsync_learnmorelink");

        public static string clouddrive_desktop_onboarding_setupsync_moreinfo => Localize("clouddrive_desktop_onboarding_setupsync_moreinfo");

        public static string clouddrive_desktop_onboarding_setupsync_otheritem_title => Localize("clouddrive_desktop_onboarding_setupsync_otheritem_title");

        public static string clouddrive_desktop_onboarding_setupsync_subtitle => Localize("clouddrive_desktop_onboarding_setupsync_subtitle");

        public static string clouddrive_desktop_onboarding_setupsync_title => Localize("clouddrive_desktop_onboarding_setupsync_title");

        public static string clouddrive_desktop_onboarding_skip_button => Localize("clouddrive_desktop_onboarding_skip_button");

        public static string clouddrive_desktop_onboarding_startbackup => Localize("clouddrive_desktop_onboarding_startbackup");

        public static string clouddrive_desktop_onboarding_startsync => Localize("clouddrive_desktop_onboarding_startsync");

        public static string clouddrive_desktop_onboarding_startsyncing_header => Localize("clouddrive_desktop_onboarding_startsyncing_header");

        /// <summary>
        /// The changeexisting and overlappingwithautosave keys each pair a header with a warning
        /// message.
        /// </summary>
        public static string clouddrive_desktop_onboarding_syncfolder_changeexisting_header => Localize("clouddrive_desktop_onboarding_syncfolder_changeexisting_header");

        public static string clouddrive_desktop_onboarding_syncfolder_changeexisting_warningmessage => Localize("clouddrive_desktop_onboarding_syncfolder_changeexisting_warningmessage");

        public static string clouddrive_desktop_onboarding_syncfolder_overlappingwithautosave_header => Localize("clouddrive_desktop_onboarding_syncfolder_overlappingwithautosave_header");

        public static string clouddrive_desktop_onboarding_syncfolder_overlappingwithautosave_warningmessage => Localize("clouddrive_desktop_onboarding_syncfolder_overlappingwithautosave_warningmessage");

        public static string clouddrive_desktop_onboarding_welcome_header => Localize("clouddrive_desktop_onboarding_welcome_header");

        public static string clouddrive_desktop_onboarding_welcome_info => Localize("clouddrive_desktop_onboarding_welcome_info");

        /// <summary>
        /// One key for the outage banner text, read again on each access, so a language change
        /// through the bundle route reaches it on the next read.
        /// </summary>
        public static string clouddrive_desktop_outage_banner_text => Localize("clouddrive_desktop_outage_banner_text");

        /// <summary>
        /// pause, pause_allactivity and pausing are three separate texts. The progressive form is a
        /// different key, not derived from pause.
        /// </summary>
        public static string clouddrive_desktop_pause => Localize("clouddrive_desktop_pause");

        public static string clouddrive_desktop_pause_allactivity => Localize("clouddrive_desktop_pause_allactivity");

        public static string clouddrive_desktop_pausing => Localize("clouddrive_desktop_pausing");

        /// <summary>
        /// The percent-uploaded text is returned unformatted. For 42 percent, the number is
        /// inserted by whoever formats the text.
        /// </summary>
        public static string clouddrive_desktop_percentuploadedformat => Localize("clouddrive_desktop_percentuploadedformat");

        /// <summary>
        /// The photolibrary and photoslibrary prefixes differ by one letter and are distinct keys.
        /// Each needs its own table entry under its exact spelling.
        /// </summary>
        public static string clouddrive_desktop_photolibrary_confirmpermissions => Localize("clouddrive_desktop_photolibrary_confirmpermissions");

        public static string clouddrive_desktop_photolibrary_grantpermissions => Localize("clouddrive_desktop_photolibrary_grantpermissions");

        /// <summary>
        /// The _partial variants of the photo count and folder size texts are separate keys from
        /// the full ones.
        /// </summary>
        public static string clouddrive_desktop_photos_folder_size_partial => Localize("clouddrive_desktop_photos_folder_size_partial");

        public static string clouddrive_desktop_photos_videos_count => Localize("clouddrive_desktop_photos_videos_count");

        public static string clouddrive_desktop_photos_videos_count_partial => Localize("clouddrive_desktop_photos_videos_count_partial");

        public static string clouddrive_desktop_photoslibrary_dialog_learnmorebutton => Localize("clouddrive_desktop_photoslibrary_dialog_learnmorebutton");

        public static string clouddrive_desktop_photoslibrary_dialog_okbutton => Localize("clouddrive_desktop_photoslibrary_dialog_okbutton");

        public static string clouddrive_desktop_photoslibrary_dialogmessage => Localize("clouddrive_desktop_photoslibrary_dialogmessage");

        public static string clouddrive_desktop_photoslibrary_dialogtitle => Localize("clouddrive_desktop_photoslibrary_dialogtitle");

        /// <summary>
        /// plural_errorsformat has a singular counterpart further down (singular_errorsformat).
        /// Choosing between them by count happens outside this class.
        /// </summary>
        public static string clouddrive_desktop_plural_errorsformat => Localize("clouddrive_desktop_plural_errorsformat");

        /// <summary>
        /// The preferences_ group holds window, tab and option labels. Each is a separate lookup
        /// through the shared route, with no grouping in Localize.
        /// </summary>
        public static string clouddrive_desktop_preferences_account_title => Localize("clouddrive_desktop_preferences_account_title");

        public static string clouddrive_desktop_preferences_advanced_title => Localize("clouddrive_desktop_preferences_advanced_title");

        public static string clouddrive_desktop_preferences_applyButton => Localize("clouddrive_desktop_preferences_applyButton");

        public static string clouddrive_desktop_preferences_auto_start_application => Localize("clouddrive_desktop_preferences_auto_start_application");

        public static string clouddrive_desktop_preferences_autoconnect_tooltip => Localize("clouddrive_desktop_preferences_autoconnect_tooltip");

        public static string clouddrive_desktop_preferences_backup_enable_autoconnect => Localize("clouddrive_desktop_preferences_backup_enable_autoconnect");

        public static string clouddrive_desktop_preferences_backup_reset_button_text => Localize("clouddrive_desktop_preferences_backup_reset_button_text");

        public static string clouddrive_desktop_preferences_backup_reset_title => Localize("clouddrive_desktop_preferences_backup_reset_title");

        public static string clouddrive_desktop_preferences_backup_resetconfirmationheader => Localize("clouddrive_desktop_preferences_backup_resetconfirmationheader");

        public static string clouddrive_desktop_preferences_backup_resetconfirmationtextmessage => Localize("clouddrive_desktop_preferences_backup_resetconfirmationtextmessage");

        public static string clouddrive_desktop_preferences_backup_title => Localize("clouddrive_desktop_preferences_backup_title");

        /// <summary>
        /// The bandwidth keys are labels for limit settings. No rate is computed or checked here.
        /// </summary>
        public static string clouddrive_desktop_preferences_bandwidth_dont_limit_title => Localize("clouddrive_desktop_preferences_bandwidth_dont_limit_title");

        public static string clouddrive_desktop_preferences_bandwidth_downloads_slider_title => Localize("clouddrive_desktop_preferences_bandwidth_downloads_slider_title");

        public static string clouddrive_desktop_preferences_bandwidth_downloads_title => Localize("clouddrive_desktop_preferences_bandwidth_downloads_title");

        public static string clouddrive_desktop_preferences_bandwidth_limit_to_title => Localize("clouddrive_desktop_preferences_bandwidth_limit_to_title");

        public static string clouddrive_desktop_preferences_bandwidth_rate => Localize("clouddrive_desktop_preferences_bandwidth_rate");

        public static string clouddrive_desktop_preferences_bandwidth_settings_title => Localize("clouddrive_desktop_preferences_bandwidth_settings_title");

        public static string clouddrive_desktop_preferences_bandwidth_title => Localize("clouddrive_desktop_preferences_bandwidth_title");

        public static string clouddrive_desktop_preferences_bandwidth_uploads_slider_title => Localize("clouddrive_desktop_preferences_bandwidth_uploads_slider_title");

        public static string clouddrive_desktop_preferences_bandwidth_uploads_title => Localize("clouddrive_desktop_preferences_bandwidth_uploads_title");

        public static string clouddrive_desktop_preferences_diagnostics_section_title => Localize("clouddrive_desktop_preferences_diagnostics_section_title");

        public static string clouddrive_desktop_preferences_download_rate_title => Localize("clouddrive_desktop_preferences_download_rate_title");

        public static string clouddrive_desktop_preferences_enable_notifications => Localize("clouddrive_desktop_preferences_enable_notifications");

        public static string clouddrive_desktop_preferences_enablenotificationbadges => Localize("clouddrive_desktop_preferences_enablenotificationbadges");

        public static string clouddrive_desktop_preferences_exclude_syncing_new_cloud_folders => Localize("clouddrive_desktop_preferences_exclude_syncing_new_cloud_folders");

        public static string clouddrive_desktop_preferences_excludehiddenfiles => Localize("clouddrive_desktop_preferences_excludehiddenfiles");

        public static string clouddrive_desktop_preferences_filter_potentialduplicates_description => Localize("clouddrive_desktop_preferences_filter_potentialduplicates_description");

        public static string clouddrive_desktop_preferences_filter_potentialduplicates_title => Localize("clouddrive_desktop_preferences_filter_potentialduplicates_title");

        public static string clouddrive_desktop_preferences_general_title => Localize("clouddrive_desktop_preferences_general_title");

        public static string clouddrive_desktop_preferences_includehiddenfiles => Localize("clouddrive_desktop_preferences_includehiddenfiles");

        /// <summary>
        /// The insufficientpermission keys hold two alternative action texts, one about opening
        /// system preferences and one about running as administrator. Nothing here chooses between
        /// them.
        /// </summary>
        public static string clouddrive_desktop_preferences_insufficientpermission_opensystempreferences => Localize("clouddrive_desktop_preferences_insufficientpermission_opensystempreferences");

        public static string clouddrive_desktop_preferences_insufficientpermission_runasadmin => Localize("clouddrive_desktop_preferences_insufficientpermission_runasadmin");

        public static string clouddrive_desktop_preferences_manageStorage => Localize("clouddrive_desktop_preferences_manageStorage");

        public static string clouddrive_desktop_preferences_okButton => Localize("clouddrive_desktop_preferences_okButton");

        public static string clouddrive_desktop_preferences_option_notavailable => Localize("clouddrive_desktop_preferences_option_notavailable");

        /// <summary>
        /// The three proxy modes (autodetect, manual, noproxy) each have a label and a description
        /// key, six entries in all.
        /// </summary>
        public static string clouddrive_desktop_preferences_proxy_autodetect => Localize("clouddrive_desktop_preferences_proxy_autodetect");

        public static string clouddrive_desktop_preferences_proxy_autodetect_description => Localize("clouddrive_desktop_preferences_proxy_autodetect_description");

        public static string clouddrive_desktop_preferences_proxy_manual => Localize("clouddrive_desktop_preferences_proxy_manual");

        public static string clouddrive_desktop_preferences_proxy_manual_description => Localize("clouddrive_desktop_preferences_proxy_manual_description");

        public static string clouddrive_desktop_preferences_proxy_noproxy => Localize("clouddrive_desktop_preferences_proxy_noproxy");

        public static string clouddrive_desktop_preferences_proxy_noproxy_description => Localize("clouddrive_desktop_preferences_proxy_noproxy_description");

        public static string clouddrive_desktop_preferences_proxy_portlabel => Localize("clouddrive_desktop_preferences_proxy_portlabel");

        public static string clouddrive_desktop_preferences_proxy_proxysettingstype_label => Localize("clouddrive_desktop_preferences_proxy_proxysettingstype_label");

        public static string clouddrive_desktop_preferences_proxy_serverlabel => Localize("clouddrive_desktop_preferences_proxy_serverlabel");

        public static string clouddrive_desktop_preferences_proxy_title => Localize("clouddrive_desktop_preferences_proxy_title");

        public static string clouddrive_desktop_preferences_proxy_warning_text => Localize("clouddrive_desktop_preferences_proxy_warning_text");

        public static string clouddrive_desktop_preferences_proxy_warning_title => Localize("clouddrive_desktop_preferences_proxy_warning_title");

        /// <summary>
        /// The selective sync button and title are separate keys from the selectivesyncwindow group
        /// further down.
        /// </summary>
        public static string clouddrive_desktop_preferences_selective_sync_button_text => Localize("clouddrive_desktop_preferences_selective_sync_button_text");

        public static string clouddrive_desktop_preferences_selective_sync_title => Localize("clouddrive_desktop_preferences_selective_sync_title");

        /// <summary>
        /// preferences_send_logs_button_text and preferences_send_logs_tooltip have near twins
        /// without the preferences_ prefix further down. The four are distinct keys.
        /// </summary>
        public static string clouddrive_desktop_preferences_send_logs_button_text => Localize("clouddrive_desktop_preferences_send_logs_button_text");

        public static string clouddrive_desktop_preferences_send_logs_tooltip => Localize("clouddrive_desktop_preferences_send_logs_tooltip");

        public static string clouddrive_desktop_preferences_signed_in_title => Localize("clouddrive_desktop_preferences_signed_in_title");

        public static string clouddrive_desktop_preferences_signout => Localize("clouddrive_desktop_preferences_signout");

        /// <summary>
        /// The signout dialog title is a separate key from the signout_message entry further down,
        /// and each is read independently.
        /// </summary>
        public static string clouddrive_desktop_preferences_signout_dialog_title => Localize("clouddrive_desktop_preferences_signout_dialog_title");

        public static string clouddrive_desktop_preferences_sync_new_cloud_folders => Localize("clouddrive_desktop_preferences_sync_new_cloud_folders");

        public static string clouddrive_desktop_preferences_sync_title => Localize("clouddrive_desktop_preferences_sync_title");

        public static string clouddrive_desktop_preferences_system_settings => Localize("clouddrive_desktop_preferences_system_settings");

        public static string clouddrive_desktop_preferences_upload_rate_title => Localize("clouddrive_desktop_preferences_upload_rate_title");

        public static string clouddrive_desktop_preferences_uploadhiddenfiles => Localize("clouddrive_desktop_preferences_uploadhiddenfiles");

        public static string clouddrive_desktop_preferences_uploadhiddenfiles_tooltip => Localize("clouddrive_desktop_preferences_uploadhiddenfiles_tooltip");

        /// <summary>
        /// The window close dialog has a title key and a warning title and message pair, three
        /// entries in all.
        /// </summary>
        public static string clouddrive_desktop_preferences_window_close_dialog_title => Localize("clouddrive_desktop_preferences_window_close_dialog_title");

        public static string clouddrive_desktop_preferences_window_close_warning_dialog_message => Localize("clouddrive_desktop_preferences_window_close_warning_dialog_message");

        public static string clouddrive_desktop_preferences_window_close_warning_dialog_title => Localize("clouddrive_desktop_preferences_window_close_warning_dialog_title");

        public static string clouddrive_desktop_preferences_window_title => Localize("clouddrive_desktop_preferences_window_title");

        /// <summary>
        /// The release notes close text is its own key, separate from close and about_close.
        /// </summary>
        public static string clouddrive_desktop_releasenotes_close => Localize("clouddrive_desktop_releasenotes_close");

        /// <summary>
        /// albumcountmultiformat and albumcountsingleformat are plural and singular forms. Localize
        /// does not pick one by count.
        /// </summary>
        public static string clouddrive_desktop_restore_albumcountmultiformat => Localize("clouddrive_desktop_restore_albumcountmultiformat");

        public static string clouddrive_desktop_restore_albumcountsingleformat => Localize("clouddrive_desktop_restore_albumcountsingleformat");

        public static string clouddrive_desktop_restore_albumsearch => Localize("clouddrive_desktop_restore_albumsearch");

        public static string clouddrive_desktop_restore_downloadalbum => Localize("clouddrive_desktop_restore_downloadalbum");

        public static string clouddrive_desktop_restore_downloadfolder => Localize("clouddrive_desktop_restore_downloadfolder");

        /// <summary>
        /// The restore_ keys include a search-failure text and a retry text under separate keys.
        /// </summary>
        public static string clouddrive_desktop_restore_header => Localize("clouddrive_desktop_restore_header");

        public static string clouddrive_desktop_restore_noalbumsfromsearch => Localize("clouddrive_desktop_restore_noalbumsfromsearch");

        public static string clouddrive_desktop_restore_noalbumsfromsearch_retry => Localize("clouddrive_desktop_restore_noalbumsfromsearch_retry");

        public static string clouddrive_desktop_restore_noalbumsfromservice => Localize("clouddrive_desktop_restore_noalbumsfromservice");

        public static string clouddrive_desktop_restore_selectalbum => Localize("clouddrive_desktop_restore_selectalbum");

        /// <summary>
        /// resume, resume_allactivity and resuming mirror the pause trio as separate keys.
        /// </summary>
        public static string clouddrive_desktop_resume => Localize("clouddrive_desktop_resume");

        public static string clouddrive_desktop_resume_allactivity => Localize("clouddrive_desktop_resume_allactivity");

        public static string clouddrive_desktop_resuming => Localize("clouddrive_desktop_resuming");

        /// <summary>
        /// retry and retryall are separate keys, and failedsyncitemswindow_retry is a third.
        /// </summary>
        public static string clouddrive_desktop_retry => Localize("clouddrive_desktop_retry");

        public static string clouddrive_desktop_retryall => Localize("clouddrive_desktop_retryall");

        /// <summary>
        /// The three scheduleerror kinds (destination missing, folder missing, name conflict) each
        /// have a header and a text key, six entries in all.
        /// </summary>
        public static string clouddrive_desktop_scheduleerror_destinationmissing_header => Localize("clouddrive_desktop_scheduleerror_destinationmissing_header");

        public static string clouddrive_desktop_scheduleerror_destinationmissing_text => Localize("clouddrive_desktop_scheduleerror_destinationmissing_text");

        public static string clouddrive_desktop_scheduleerror_foldermissing_header => Localize("clouddrive_desktop_scheduleerror_foldermissing_header");

        public static string clouddrive_desktop_scheduleerror_foldermissing_text => Localize("clouddrive_desktop_scheduleerror_foldermissing_text");

        public static string clouddrive_desktop_scheduleerror_nameconflict_header => Localize("clouddrive_desktop_scheduleerror_nameconflict_header");

        public static string clouddrive_desktop_scheduleerror_nameconflict_text => Localize("clouddrive_desktop_scheduleerror_nameconflict_text");

        /// <summary>
        /// The schedules_ warning keys have _plural variants near the end of the class. Both forms
        /// must be present in each table.
        /// </summary>
        public static string clouddrive_desktop_schedules_overlappingfolder_warningmessage => Localize("clouddrive_desktop_schedules_overlappingfolder_warningmessage");

        public static string clouddrive_desktop_schedules_restrictedfolder_warningheader => Localize("clouddrive_desktop_schedules_restrictedfolder_warningheader");

        public static string clouddrive_desktop_schedules_restrictedfolder_warningmessage => Localize("clouddrive_desktop_schedules_restrictedfolder_warningmessage");

        public static string clouddrive_desktop_schedules_rootfolder_warningmessage => Localize("clouddrive_desktop_schedules_rootfolder_warningmessage");

        public static string clouddrive_desktop_schedules_syncfolder_warningmessage => Localize("clouddrive_desktop_schedules_syncfolder_warningmessage");

        /// <summary>
        /// see_all_folders and see_less_folders are a toggle pair, and Localize keeps no state
        /// about which one is showing.
        /// </summary>
        public static string clouddrive_desktop_see_all_folders => Localize("clouddrive_desktop_see_all_folders");

        public static string clouddrive_desktop_see_less_folders => Localize("clouddrive_desktop_see_less_folders");

        /// <summary>
        /// The selectivesyncwindow keys include menu actions for viewing locally and on the web.
        /// These are labels; nothing is opened here.
        /// </summary>
        public static string clouddrive_desktop_selectivesyncwindow_confirmationbody => Localize("clouddrive_desktop_selectivesyncwindow_confirmationbody");

        public static string clouddrive_desktop_selectivesyncwindow_confirmationheader => Localize("clouddrive_desktop_selectivesyncwindow_confirmationheader");

        public static string clouddrive_desktop_selectivesyncwindow_contextmenuviewlocally => Localize("clouddrive_desktop_selectivesyncwindow_contextmenuviewlocally");

        public static string clouddrive_desktop_selectivesyncwindow_contextmenuviewonweb => Localize("clouddrive_desktop_selectivesyncwindow_contextmenuviewonweb");

        public static string clouddrive_desktop_selectivesyncwindow_header => Localize("clouddrive_desktop_selectivesyncwindow_header");

        public static string clouddrive_desktop_selectivesyncwindow_info => Localize("clouddrive_desktop_selectivesyncwindow_info");

        public static string clouddrive_desktop_selectivesyncwindow_selectall => Localize("clouddrive_desktop_selectivesyncwindow_selectall");

        public static string clouddrive_desktop_selectivesyncwindow_selectnone => Localize("clouddrive_desktop_selectivesyncwindow_selectnone");

        public static string clouddrive_desktop_selectivesyncwindow_sync => Localize("clouddrive_desktop_selectivesyncwindow_sync");

        public static string clouddrive_desktop_selectivesyncwindow_title => Localize("clouddrive_desktop_selectivesyncwindow_title");

        /// <summary>
        /// The send_logs dialog has success and failure variants, each with a title and message
        /// key.
        /// </summary>
        public static string clouddrive_desktop_send_logs_button_text => Localize("clouddrive_desktop_send_logs_button_text");

        public static string clouddrive_desktop_send_logs_failure_dialog_message => Localize("clouddrive_desktop_send_logs_failure_dialog_message");

        public static string clouddrive_desktop_send_logs_failure_dialog_title => Localize("clouddrive_desktop_send_logs_failure_dialog_title");

        public static string clouddrive_desktop_send_logs_success_dialog_message => Localize("clouddrive_desktop_send_logs_success_dialog_message");

        public static string clouddrive_desktop_send_logs_success_dialog_title => Localize("clouddrive_desktop_send_logs_success_dialog_title");

        public static string clouddrive_desktop_send_logs_tooltip => Localize("clouddrive_desktop_send_logs_tooltip");

        /// <summary>
        /// serviceunavailable_info and _message here differ from the syncwindow serviceunavailable
        /// keys further down, and each is looked up separately.
        /// </summary>
        public static string clouddrive_desktop_serviceunavailable_info => Localize("clouddrive_desktop_serviceunavailable_info");

        public static string clouddrive_desktop_serviceunavailable_message => Localize("clouddrive_desktop_serviceunavailable_message");

        public static string clouddrive_desktop_signout_message => Localize("clouddrive_desktop_signout_message");

        /// <summary>
        /// singular_errorsformat pairs with plural_errorsformat. The count that picks one is not
        /// seen by this class.
        /// </summary>
        public static string clouddrive_desktop_singular_errorsformat => Localize("clouddrive_desktop_singular_errorsformat");

        public static string clouddrive_desktop_skip => Localize("clouddrive_desktop_skip");

        public static string clouddrive_desktop_start => Localize("clouddrive_desktop_start");

        /// <summary>
        /// The startup window greeting and loading message are read the same way as every other
        /// key. If App.LanguageOverride is set before these first reads, the cached table is loaded
        /// for that language.
        /// </summary>
        public static string clouddrive_desktop_startupwindow_greeting => Localize("clouddrive_desktop_startupwindow_greeting");

        public static string clouddrive_desktop_startupwindow_loadingmessage => Localize("clouddrive_desktop_startupwindow_loadingmessage");

        /// <summary>
        /// The statuspopup_ keys give one text per activity state. Localize reads no activity
        /// state, so the reader must select the matching property.
        /// </summary>
        public static string clouddrive_desktop_statuspopup_backingup => Localize("clouddrive_desktop_statuspopup_backingup");

        public static string clouddrive_desktop_statuspopup_backupcomplete => Localize("clouddrive_desktop_statuspopup_backupcomplete");

        public static string clouddrive_desktop_statuspopup_backuppaused => Localize("clouddrive_desktop_statuspopup_backuppaused");

        public static string clouddrive_desktop_statuspopup_downloadcomplete => Localize("clouddrive_desktop_statuspopup_downloadcomplete");

        public static string clouddrive_desktop_statuspopup_downloadcomplete_witherrors => Localize("clouddrive_desktop_statuspopup_downloadcomplete_witherrors");

        public static string clouddrive_desktop_statuspopup_downloading => Localize("clouddrive_desktop_statuspopup_downloading");

        public static string clouddrive_desktop_statuspopup_nobackups => Localize("clouddrive_desktop_statuspopup_nobackups");

        public static string clouddrive_desktop_statuspopup_nonotifications => Localize("clouddrive_desktop_statuspopup_nonotifications");

        public static string clouddrive_desktop_statuspopup_notification_dismiss => Localize("clouddrive_desktop_statuspopup_notification_dismiss");

        /// <summary>
        /// nearquota and overquota are separate notification keys, each returned as stored.
        /// </summary>
        public static string clouddrive_desktop_statuspopup_notification_nearquota => Localize("clouddrive_desktop_statuspopup_notification_nearquota");

        public static string clouddrive_desktop_statuspopup_notification_overquota => Localize("clouddrive_desktop_statuspopup_notification_overquota");

        public static string clouddrive_desktop_statuspopup_notification_splityear => Localize("clouddrive_desktop_statuspopup_notification_splityear");

        public static string clouddrive_desktop_statuspopup_notification_thisdaymemoriesfrom => Localize("clouddrive_desktop_statuspopup_notification_thisdaymemoriesfrom");

        public static string clouddrive_desktop_statuspopup_notification_thisdaytext => Localize("clouddrive_desktop_statuspopup_notification_thisdaytext");

        /// <summary>
        /// thisdayyearformat is returned unformatted, so any year value is inserted by its reader.
        /// </summary>
        public static string clouddrive_desktop_statuspopup_notification_thisdayyearformat => Localize("clouddrive_desktop_statuspopup_notification_thisdayyearformat");

        public static string clouddrive_desktop_statuspopup_notification_updateavailable => Localize("clouddrive_desktop_statuspopup_notification_updateavailable");

        public static string clouddrive_desktop_statuspopup_notification_updatenow => Localize("clouddrive_desktop_statuspopup_notification_updatenow");

        public static string clouddrive_desktop_statuspopup_notifications => Localize("clouddrive_desktop_statuspopup_notifications");

        /// <summary>
        /// The stats keys split by one or several errors and with or without remaining items, five
        /// entries in all. The reader picks one from its counts.
        /// </summary>
        public static string clouddrive_desktop_statuspopup_stats_error => Localize("clouddrive_desktop_statuspopup_stats_error");

        public static string clouddrive_desktop_statuspopup_stats_errors => Localize("clouddrive_desktop_statuspopup_stats_errors");

        public static string clouddrive_desktop_statuspopup_stats_remaining => Localize("clouddrive_desktop_statuspopup_stats_remaining");

        public static string clouddrive_desktop_statuspopup_stats_remaininganderror => Localize("clouddrive_desktop_statuspopup_stats_remaininganderror");

        public static string clouddrive_desktop_statuspopup_stats_remaininganderrors => Localize("clouddrive_desktop_statuspopup_stats_remaininganderrors");

        public static string clouddrive_desktop_statuspopup_synccomplete => Localize("clouddrive_desktop_statuspopup_synccomplete");

        public static string clouddrive_desktop_statuspopup_syncing => Localize("clouddrive_desktop_statuspopup_syncing");

        /// <summary>
        /// The statuswindow_ group is the largest family here. Every member is still a single
        /// Localize call on its own key, so its size has no effect on how lookups behave.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_backup_emptytab_choosefolderbuttontitle => Localize("clouddrive_desktop_statuswindow_backup_emptytab_choosefolderbuttontitle");

        public static string clouddrive_desktop_statuswindow_backup_emptytab_ortitle => Localize("clouddrive_desktop_statuswindow_backup_emptytab_ortitle");

        public static string clouddrive_desktop_statuswindow_backup_emptytab_subtitle => Localize("clouddrive_desktop_statuswindow_backup_emptytab_subtitle");

        public static string clouddrive_desktop_statuswindow_backup_emptytab_title => Localize("clouddrive_desktop_statuswindow_backup_emptytab_title");

        public static string clouddrive_desktop_statuswindow_browsehint => Localize("clouddrive_desktop_statuswindow_browsehint");

        public static string clouddrive_desktop_statuswindow_browsetouploadbuttontitle => Localize("clouddrive_desktop_statuswindow_browsetouploadbuttontitle");

        public static string clouddrive_desktop_statuswindow_calculating => Localize("clouddrive_desktop_statuswindow_calculating");

        /// <summary>
        /// cancel and canceling texts exist separately for downloads and uploads, four keys in all.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_canceldownloadbuttontitle => Localize("clouddrive_desktop_statuswindow_canceldownloadbuttontitle");

        public static string clouddrive_desktop_statuswindow_cancelingdownloadbuttontitle => Localize("clouddrive_desktop_statuswindow_cancelingdownloadbuttontitle");

        public static string clouddrive_desktop_statuswindow_cancelinguploadbuttontitle => Localize("clouddrive_desktop_statuswindow_cancelinguploadbuttontitle");

        public static string clouddrive_desktop_statuswindow_canceluploadbuttontitle => Localize("clouddrive_desktop_statuswindow_canceluploadbuttontitle");

        public static string clouddrive_desktop_statuswindow_clearcompletedbuttontitle => Localize("clouddrive_desktop_statuswindow_clearcompletedbuttontitle");

        public static string clouddrive_desktop_statuswindow_clearcompletedconfirmationheader => Localize("clouddrive_desktop_statuswindow_clearcompletedconfirmationheader");

        public static string clouddrive_desktop_statuswindow_clearcompletedconfirmationtext => Localize("clouddrive_desktop_statuswindow_clearcompletedconfirmationtext");

        public static string clouddrive_desktop_statuswindow_dateuploadedcolumntitle => Localize("clouddrive_desktop_statuswindow_dateuploadedcolumntitle");

        public static string clouddrive_desktop_statuswindow_download_morefolders_buttontitle => Localize("clouddrive_desktop_statuswindow_download_morefolders_buttontitle");

        public static string clouddrive_desktop_statuswindow_downloadallcloudfilesbuttontitle => Localize("clouddrive_desktop_statuswindow_downloadallcloudfilesbuttontitle");

        /// <summary>
        /// downloaderrorlong_local_filenotfound and the later errorlong_local_filenotfound are
        /// different keys even though their endings match. Each needs its own entry.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_downloaderrorlong_local_filenotfound => Localize("clouddrive_desktop_statuswindow_downloaderrorlong_local_filenotfound");

        public static string clouddrive_desktop_statuswindow_downloaderrorlong_local_foldernotfound => Localize("clouddrive_desktop_statuswindow_downloaderrorlong_local_foldernotfound");

        public static string clouddrive_desktop_statuswindow_downloadnotallowedinsyncfolderbody => Localize("clouddrive_desktop_statuswindow_downloadnotallowedinsyncfolderbody");

        public static string clouddrive_desktop_statuswindow_downloadnotallowedinsyncfolderheader => Localize("clouddrive_desktop_statuswindow_downloadnotallowedinsyncfolderheader");

        /// <summary>
        /// notenoughspace has a warning key plus separate title and message keys, three lookups in
        /// all.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_downloadnotenoughspacewarning => Localize("clouddrive_desktop_statuswindow_downloadnotenoughspacewarning");

        public static string clouddrive_desktop_statuswindow_downloadnotenoughspacewarning_message => Localize("clouddrive_desktop_statuswindow_downloadnotenoughspacewarning_message");

        public static string clouddrive_desktop_statuswindow_downloadnotenoughspacewarning_title => Localize("clouddrive_desktop_statuswindow_downloadnotenoughspacewarning_title");

        public static string clouddrive_desktop_statuswindow_downloads_clearcompletedconfirmationtextmessage => Localize("clouddrive_desktop_statuswindow_downloads_clearcompletedconfirmationtextmessage");

        public static string clouddrive_desktop_statuswindow_downloads_destinationpicker => Localize("clouddrive_desktop_statuswindow_downloads_destinationpicker");

        public static string clouddrive_desktop_statuswindow_downloadtabtitle => Localize("clouddrive_desktop_statuswindow_downloadtabtitle");

        public static string clouddrive_desktop_statuswindow_draganddropoverlay_message => Localize("clouddrive_desktop_statuswindow_draganddropoverlay_message");

        public static string clouddrive_desktop_statuswindow_emptycolumnstring => Localize("clouddrive_desktop_statuswindow_emptycolumnstring");

        public static string clouddrive_desktop_statuswindow_emptystate_browsetodownloadbuttontitle => Localize("clouddrive_desktop_statuswindow_emptystate_browsetodownloadbuttontitle");

        public static string clouddrive_desktop_statuswindow_emptystate_browsetouploadbuttontitle => Localize("clouddrive_desktop_statuswindow_emptystate_browsetouploadbuttontitle");

        public static string clouddrive_desktop_statuswindow_emptystate_download_folderdownloadbutton => Localize("clouddrive_desktop_statuswindow_emptystate_download_folderdownloadbutton");

        public static string clouddrive_desktop_statuswindow_emptystate_download_folderdownloadheader => Localize("clouddrive_desktop_statuswindow_emptystate_download_folderdownloadheader");

        public static string clouddrive_desktop_statuswindow_emptystate_downloadbuttontitle => Localize("clouddrive_desktop_statuswindow_emptystate_downloadbuttontitle");

        public static string clouddrive_desktop_statuswindow_emptystate_downloadmessage => Localize("clouddrive_desktop_statuswindow_emptystate_downloadmessage");

        public static string clouddrive_desktop_statuswindow_emptystate_downloadmessage_nosize => Localize("clouddrive_desktop_statuswindow_emptystate_downloadmessage_nosize");

        public static string clouddrive_desktop_statuswindow_emptystate_selectfoldersbuttontitle => Localize("clouddrive_desktop_statuswindow_emptystate_selectfoldersbuttontitle");

        /// <summary>
        /// The long permission error has nine variants, one per operation kind plus Unknown, while
        /// the short form has a single key. Mapping an operation to its variant happens outside
        /// this class.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForAddChild => Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForAddChild");

        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForDownload => Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForDownload");

        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForMove => Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForMove");

        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForPurge => Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForPurge");

        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForShare => Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForShare");

        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForTrashRestore => Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForTrashRestore");

        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForUpdateContent => Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForUpdateContent");

        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForUpdateMetadata => Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForUpdateMetadata");

        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_Unknown => Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_Unknown");

        /// <summary>
        /// The errorlong_ keys are the detailed forms, and most have errorshort_ partners further
        /// down. A missing long text does not fall back to the short one; it shows the placeholder.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_errorlong_cloud_maxfilesizeexceeded => Localize("clouddrive_desktop_statuswindow_errorlong_cloud_maxfilesizeexceeded");

        public static string clouddrive_desktop_statuswindow_errorlong_cloud_nodenotfound => Localize("clouddrive_desktop_statuswindow_errorlong_cloud_nodenotfound");

        public static string clouddrive_desktop_statuswindow_errorlong_filepathcollision => Localize("clouddrive_desktop_statuswindow_errorlong_filepathcollision");

        public static string clouddrive_desktop_statuswindow_errorlong_folderpathcollision => Localize("clouddrive_desktop_statuswindow_errorlong_folderpathcollision");

        public static string clouddrive_desktop_statuswindow_errorlong_local_drivenotfound => Localize("clouddrive_desktop_statuswindow_errorlong_local_drivenotfound");

        public static string clouddrive_desktop_statuswindow_errorlong_local_fileconflict => Localize("clouddrive_desktop_statuswindow_errorlong_local_fileconflict");

        public static string clouddrive_desktop_statuswindow_errorlong_local_filenotfound => Localize("clouddrive_desktop_statuswindow_errorlong_local_filenotfound");

        public static string clouddrive_desktop_statuswindow_errorlong_local_foldernotfound => Localize("clouddrive_desktop_statuswindow_errorlong_local_foldernotfound");

        public static string clouddrive_desktop_statuswindow_errorlong_local_networkdrivenotfound => Localize("clouddrive_desktop_statuswindow_errorlong_local_networkdrivenotfound");

        public static string clouddrive_desktop_statuswindow_errorlong_local_rootdirectoryuploaded => Localize("clouddrive_desktop_statuswindow_errorlong_local_rootdirectoryuploaded");

        public static string clouddrive_desktop_statuswindow_errorlong_pathinvalidcharacters => Localize("clouddrive_desktop_statuswindow_errorlong_pathinvalidcharacters");

        /// <summary>
        /// willretry is a long-form error text with no short partner in this class.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_errorlong_willretry => Localize("clouddrive_desktop_statuswindow_errorlong_willretry");

        public static string clouddrive_desktop_statuswindow_errorlongclouddriveoverquota => Localize("clouddrive_desktop_statuswindow_errorlongclouddriveoverquota");

        public static string clouddrive_desktop_statuswindow_errorlongdoesnotexist => Localize("clouddrive_desktop_statuswindow_errorlongdoesnotexist");

        public static string clouddrive_desktop_statuswindow_errorlongfatal => Localize("clouddrive_desktop_statuswindow_errorlongfatal");

        public static string clouddrive_desktop_statuswindow_errorlongfileinuse => Localize("clouddrive_desktop_statuswindow_errorlongfileinuse");

        public static string clouddrive_desktop_statuswindow_errorlongio => Localize("clouddrive_desktop_statuswindow_errorlongio");

        public static string clouddrive_desktop_statuswindow_errorlongiphotonotsupported => Localize("clouddrive_desktop_statuswindow_errorlongiphotonotsupported");

        public static string clouddrive_desktop_statuswindow_errorlongmissingfiledata => Localize("clouddrive_desktop_statuswindow_errorlongmissingfiledata");

        public static string clouddrive_desktop_statuswindow_errorlongmultipartupload => Localize("clouddrive_desktop_statuswindow_errorlongmultipartupload");

        public static string clouddrive_desktop_statuswindow_errorlongnetworkerror => Localize("clouddrive_desktop_statuswindow_errorlongnetworkerror");

        public static string clouddrive_desktop_statuswindow_errorlongobjectconflict => Localize("clouddrive_desktop_statuswindow_errorlongobjectconflict");

        public static string clouddrive_desktop_statuswindow_errorlongoutofstorage => Localize("clouddrive_desktop_statuswindow_errorlongoutofstorage");

        public static string clouddrive_desktop_statuswindow_errorlongparentdoesnotexist => Localize("clouddrive_desktop_statuswindow_errorlongparentdoesnotexist");

        public static string clouddrive_desktop_statuswindow_errorlongpathnotvalid => Localize("clouddrive_desktop_statuswindow_errorlongpathnotvalid");

        public static string clouddrive_desktop_statuswindow_errorlongpathtoolong => Localize("clouddrive_desktop_statuswindow_errorlongpathtoolong");

        public static string clouddrive_desktop_statuswindow_errorlongpermissions => Localize("clouddrive_desktop_statuswindow_errorlongpermissions");

        /// <summary>
        /// networkredirect sits out of alphabetical order among the errorlong keys, so the key has
        /// to be searched for by name.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_errorlong_networkredirect => Localize("clouddrive_desktop_statuswindow_errorlong_networkredirect");

        public static string clouddrive_desktop_statuswindow_errorlongunknown => Localize("clouddrive_desktop_statuswindow_errorlongunknown");

        public static string clouddrive_desktop_statuswindow_errors => Localize("clouddrive_desktop_statuswindow_errors");

        /// <summary>
        /// The errorshort_ keys are the brief forms. A short and long text for one error are two
        /// reads and two table entries.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions => Localize("clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions");

        public static string clouddrive_desktop_statuswindow_errorshort_cloud_maxfilesizeexceeded => Localize("clouddrive_desktop_statuswindow_errorshort_cloud_maxfilesizeexceeded");

        public static string clouddrive_desktop_statuswindow_errorshort_filepathcollision => Localize("clouddrive_desktop_statuswindow_errorshort_filepathcollision");

        public static string clouddrive_desktop_statuswindow_errorshort_folderpathcollision => Localize("clouddrive_desktop_statuswindow_errorshort_folderpathcollision");

        public static string clouddrive_desktop_statuswindow_errorshort_local_drivenotfound => Localize("clouddrive_desktop_statuswindow_errorshort_local_drivenotfound");

        public static string clouddrive_desktop_statuswindow_errorshort_local_fileconflict => Localize("clouddrive_desktop_statuswindow_errorshort_local_fileconflict");

        public static string clouddrive_desktop_statuswindow_errorshort_local_filenotfound => Localize("clouddrive_desktop_statuswindow_errorshort_local_filenotfound");

        public static string clouddrive_desktop_statuswindow_errorshort_local_foldernotfound => Localize("clouddrive_desktop_statuswindow_errorshort_local_foldernotfound");

        public static string clouddrive_desktop_statuswindow_errorshort_local_networkdrivenotfound => Localize("clouddrive_desktop_statuswindow_errorshort_local_networkdrivenotfound");

        public static string clouddrive_desktop_statuswindow_errorshort_local_rootdirectoryuploaded => Localize("clouddrive_desktop_statuswindow_errorshort_local_rootdirectoryuploaded");

        public static string clouddrive_desktop_statuswindow_errorshort_pathinvalidcharacters => Localize("clouddrive_desktop_statuswindow_errorshort_pathinvalidcharacters");

        public static string clouddrive_desktop_statuswindow_errorshortclouddriveoverquota => Localize("clouddrive_desktop_statuswindow_errorshortclouddriveoverquota");

        public static string clouddrive_desktop_statuswindow_errorshortdoesnotexist => Localize("clouddrive_desktop_statuswindow_errorshortdoesnotexist");

        public static string clouddrive_desktop_statuswindow_errorshortfatal => Localize("clouddrive_desktop_statuswindow_errorshortfatal");

        public static string clouddrive_desktop_statuswindow_errorshortfileinuse => Localize("clouddrive_desktop_statuswindow_errorshortfileinuse");

        public static string clouddrive_desktop_statuswindow_errorshortio => Localize("clouddrive_desktop_statuswindow_errorshortio");

        public static string clouddrive_desktop_statuswindow_errorshortiphotonotsupported => Localize("clouddrive_desktop_statuswindow_errorshortiphotonotsupported");

        public static string clouddrive_desktop_statuswindow_errorshortmissingfiledata => Localize("clouddrive_desktop_statuswindow_errorshortmissingfiledata");

        public static string clouddrive_desktop_statuswindow_errorshortmultipartupload => Localize("clouddrive_desktop_statuswindow_errorshortmultipartupload");

        public static string clouddrive_desktop_statuswindow_errorshortnetworkerror => Localize("clouddrive_desktop_statuswindow_errorshortnetworkerror");

        public static string clouddrive_desktop_statuswindow_errorshortobjectconflict => Localize("clouddrive_desktop_statuswindow_errorshortobjectconflict");

        public static string clouddrive_desktop_statuswindow_errorshortoutofstorage => Localize("clouddrive_desktop_statuswindow_errorshortoutofstorage");

        public static string clouddrive_desktop_statuswindow_errorshortparentdoesnotexist => Localize("clouddrive_desktop_statuswindow_errorshortparentdoesnotexist");

        public static string clouddrive_desktop_statuswindow_errorshortpathnotvalid => Localize("clouddrive_desktop_statuswindow_errorshortpathnotvalid");

        public static string clouddrive_desktop_statuswindow_errorshortpathtoolong => Localize("clouddrive_desktop_statuswindow_errorshortpathtoolong");

        public static string clouddrive_desktop_statuswindow_errorshortpermissions => Localize("clouddrive_desktop_statuswindow_errorshortpermissions");

        public static string clouddrive_desktop_statuswindow_errorshort_networkredirect => Localize("clouddrive_desktop_statuswindow_errorshort_networkredirect");

        public static string clouddrive_desktop_statuswindow_errorshortunknown => Localize("clouddrive_desktop_statuswindow_errorshortunknown");

        /// <summary>
        /// The column title keys of the status window are labels only; the columns themselves are
        /// not defined here.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_filenamecolumntitle => Localize("clouddrive_desktop_statuswindow_filenamecolumntitle");

        public static string clouddrive_desktop_statuswindow_fileselectionwindowtitle => Localize("clouddrive_desktop_statuswindow_fileselectionwindowtitle");

        public static string clouddrive_desktop_statuswindow_filterall => Localize("clouddrive_desktop_statuswindow_filterall");

        public static string clouddrive_desktop_statuswindow_folderselectionwindowtitle => Localize("clouddrive_desktop_statuswindow_folderselectionwindowtitle");

        public static string clouddrive_desktop_statuswindow_hometabtitle => Localize("clouddrive_desktop_statuswindow_hometabtitle");

        public static string clouddrive_desktop_statuswindow_itemsadded => Localize("clouddrive_desktop_statuswindow_itemsadded");

        public static string clouddrive_desktop_statuswindow_lastmodified => Localize("clouddrive_desktop_statuswindow_lastmodified");

        public static string clouddrive_desktop_statuswindow_lastmodifiedcolumntitle => Localize("clouddrive_desktop_statuswindow_lastmodifiedcolumntitle");

        public static string clouddrive_desktop_statuswindow_loadmore_button => Localize("clouddrive_desktop_statuswindow_loadmore_button");

        public static string clouddrive_desktop_statuswindow_pauseallbuttontitle => Localize("clouddrive_desktop_statuswindow_pauseallbuttontitle");

        public static string clouddrive_desktop_statuswindow_preparingyourfiles => Localize("clouddrive_desktop_statuswindow_preparingyourfiles");

        public static string clouddrive_desktop_statuswindow_readdtoqueue => Localize("clouddrive_desktop_statuswindow_readdtoqueue");

        public static string clouddrive_desktop_statuswindow_resumeallbuttontitle => Localize("clouddrive_desktop_statuswindow_resumeallbuttontitle");

        public static string clouddrive_desktop_statuswindow_retryfailedbuttontitle => Localize("clouddrive_desktop_statuswindow_retryfailedbuttontitle");

        public static string clouddrive_desktop_statuswindow_retryfailedfiles_button => Localize("clouddrive_desktop_statuswindow_retryfailedfiles_button");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_backbuttontitle => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_backbuttontitle");

        /// <summary>
        /// The three content choices (everything, images, images and videos) are display labels,
        /// with no filtering logic attached.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_contenteverything => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_contenteverything");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_contentimages => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_contentimages");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_contentimagesandvideos => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_contentimagesandvideos");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_dedupeoption => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_dedupeoption");

        /// <summary>
        /// The four filename conflict choices here have counterparts in the upload_settings group
        /// near the end, where auto_rename plays the part of saveasnewfile. The two sets are
        /// separate keys and must be translated separately.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_filenameconflict_askmeeverytime => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_filenameconflict_askmeeverytime");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_filenameconflict_ignore => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_filenameconflict_ignore");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_filenameconflict_replace => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_filenameconflict_replace");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_filenameconflict_saveasnewfile => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_filenameconflict_saveasnewfile");

        /// <summary>
        /// Nine interval labels run from continuous to one week. They are listed alphabetically by
        /// key, not by length of interval, and hold no durations: five_minutes is only text, and
        /// the interval it stands for is defined elsewhere.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_continuous => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_continuous");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_five_minutes => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_five_minutes");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_day => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_day");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_hour => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_hour");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_week => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_week");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_six_hour => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_six_hour");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_ten_minutes => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_ten_minutes");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_thirty_minutes => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_thirty_minutes");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_three_hour => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_three_hour");

        /// <summary>
        /// The missingcloudpath, missingexternaldrive and missinglocalpath messages are three keys.
        /// Nothing here checks which path is missing.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_missingcloudpatherrormessage => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_missingcloudpatherrormessage");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_missingexternaldrive_errormessage => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_missingexternaldrive_errormessage");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_missinglocalpatherrormessage => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_missinglocalpatherrormessage");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_nameconflict => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_nameconflict");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_nameconflict_tooltip => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_nameconflict_tooltip");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_savebuttontitle => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_savebuttontitle");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_select_local_path_dialog_title => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_select_local_path_dialog_title");

        /// <summary>
        /// unabletosave has a generic pair and a destinationmissing pair of title and extra-text
        /// keys.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosave_destinationmissing_extra => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosave_destinationmissing_extra");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosave_destinationmissing_title => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosave_destinationmissing_title");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosaveextra => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosaveextra");

        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosavetitle => Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosavetitle");

        /// <summary>
        /// The scheduletab keys include _windows_gesture variants of edit and show-in-explorer, not
        /// chosen by platform here.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_scheduletab_editbutton => Localize("clouddrive_desktop_statuswindow_scheduletab_editbutton");

        public static string clouddrive_desktop_statuswindow_scheduletab_editbutton_windows_gesture => Localize("clouddrive_desktop_statuswindow_scheduletab_editbutton_windows_gesture");

        public static string clouddrive_desktop_statuswindow_scheduletab_mainview_addschedulebuttontitle => Localize("clouddrive_desktop_statuswindow_scheduletab_mainview_addschedulebuttontitle");

        public static string clouddrive_desktop_statuswindow_scheduletab_paused => Localize("clouddrive_desktop_statuswindow_scheduletab_paused");

        public static string clouddrive_desktop_statuswindow_scheduletab_pauseschedule => Localize("clouddrive_desktop_statuswindow_scheduletab_pauseschedule");

        public static string clouddrive_desktop_statuswindow_scheduletab_removebutton => Localize("clouddrive_desktop_statuswindow_scheduletab_removebutton");

        public static string clouddrive_desktop_statuswindow_scheduletab_removebuttonwarningmessage => Localize("clouddrive_desktop_statuswindow_scheduletab_removebuttonwarningmessage");

        public static string clouddrive_desktop_statuswindow_scheduletab_removebuttonwarningtitle => Localize("clouddrive_desktop_statuswindow_scheduletab_removebuttonwarningtitle");

        public static string clouddrive_desktop_statuswindow_scheduletab_resumeschedule => Localize("clouddrive_desktop_statuswindow_scheduletab_resumeschedule");

        /// <summary>
        /// revealinfinder and showinexplorer are alternative labels for one action. Both exist on
        /// every platform through this class.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_scheduletab_revealinfinder => Localize("clouddrive_desktop_statuswindow_scheduletab_revealinfinder");

        public static string clouddrive_desktop_statuswindow_scheduletab_scannowbutton => Localize("clouddrive_desktop_statuswindow_scheduletab_scannowbutton");

        public static string clouddrive_desktop_statuswindow_scheduletab_showinexplorer => Localize("clouddrive_desktop_statuswindow_scheduletab_showinexplorer");

        public static string clouddrive_desktop_statuswindow_scheduletab_showinexplorer_windows_gesture => Localize("clouddrive_desktop_statuswindow_scheduletab_showinexplorer_windows_gesture");

        public static string clouddrive_desktop_statuswindow_scheduletab_viewdetails_button => Localize("clouddrive_desktop_statuswindow_scheduletab_viewdetails_button");

        public static string clouddrive_desktop_statuswindow_scheduletabtitle => Localize("clouddrive_desktop_statuswindow_scheduletabtitle");

        public static string clouddrive_desktop_statuswindow_selectdownloadlocation => Localize("clouddrive_desktop_statuswindow_selectdownloadlocation");

        public static string clouddrive_desktop_statuswindow_showstatus => Localize("clouddrive_desktop_statuswindow_showstatus");

        public static string clouddrive_desktop_statuswindow_sizecolumntitle => Localize("clouddrive_desktop_statuswindow_sizecolumntitle");

        public static string clouddrive_desktop_statuswindow_sizetooltipformat => Localize("clouddrive_desktop_statuswindow_sizetooltipformat");

        public static string clouddrive_desktop_statuswindow_splitbutton_backuponce => Localize("clouddrive_desktop_statuswindow_splitbutton_backuponce");

        public static string clouddrive_desktop_statuswindow_splitbutton_scheduledbackup => Localize("clouddrive_desktop_statuswindow_splitbutton_scheduledbackup");

        public static string clouddrive_desktop_statuswindow_splitbutton_title => Localize("clouddrive_desktop_statuswindow_splitbutton_title");

        /// <summary>
        /// The status value labels (all, canceled, completed and others) are plain texts with no
        /// mapping to any status type here.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_statusall => Localize("clouddrive_desktop_statuswindow_statusall");

        public static string clouddrive_desktop_statuswindow_statuscanceled => Localize("clouddrive_desktop_statuswindow_statuscanceled");

        public static string clouddrive_desktop_statuswindow_statuscolumntitle => Localize("clouddrive_desktop_statuswindow_statuscolumntitle");

        public static string clouddrive_desktop_statuswindow_statuscompleted => Localize("clouddrive_desktop_statuswindow_statuscompleted");

        public static string clouddrive_desktop_statuswindow_statuscompleting => Localize("clouddrive_desktop_statuswindow_statuscompleting");

        public static string clouddrive_desktop_statuswindow_statuscompleting_detail => Localize("clouddrive_desktop_statuswindow_statuscompleting_detail");

        public static string clouddrive_desktop_statuswindow_statusfailed => Localize("clouddrive_desktop_statuswindow_statusfailed");

        public static string clouddrive_desktop_statuswindow_statusprocessing => Localize("clouddrive_desktop_statuswindow_statusprocessing");

        public static string clouddrive_desktop_statuswindow_statusretrying => Localize("clouddrive_desktop_statuswindow_statusretrying");

        public static string clouddrive_desktop_statuswindow_statusskipped => Localize("clouddrive_desktop_statuswindow_statusskipped");

        public static string clouddrive_desktop_statuswindow_statussyncing => Localize("clouddrive_desktop_statuswindow_statussyncing");

        public static string clouddrive_desktop_statuswindow_statuswaiting => Localize("clouddrive_desktop_statuswindow_statuswaiting");

        /// <summary>
        /// The waiting tooltip has upload and download variants, and the reader picks by direction.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_statuswaiting_upload_tooltip => Localize("clouddrive_desktop_statuswindow_statuswaiting_upload_tooltip");

        public static string clouddrive_desktop_statuswindow_statuswaiting_download_tooltip => Localize("clouddrive_desktop_statuswindow_statuswaiting_download_tooltip");

        public static string clouddrive_desktop_statuswindow_statuswarning => Localize("clouddrive_desktop_statuswindow_statuswarning");

        public static string clouddrive_desktop_statuswindow_synctabtitle => Localize("clouddrive_desktop_statuswindow_synctabtitle");

        /// <summary>
        /// The transferingmessage family varies by direction, count and outcome. Each combination
        /// is its own key, so a message for two completed uploads reads its own property instead of
        /// assembling parts.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_transferingmessage => Localize("clouddrive_desktop_statuswindow_transferingmessage");

        public static string clouddrive_desktop_statuswindow_transferingmessage_canceled => Localize("clouddrive_desktop_statuswindow_transferingmessage_canceled");

        public static string clouddrive_desktop_statuswindow_transferingmessage_complete => Localize("clouddrive_desktop_statuswindow_transferingmessage_complete");

        public static string clouddrive_desktop_statuswindow_transferingmessage_download => Localize("clouddrive_desktop_statuswindow_transferingmessage_download");

        public static string clouddrive_desktop_statuswindow_transferingmessage_download_completed => Localize("clouddrive_desktop_statuswindow_transferingmessage_download_completed");

        public static string clouddrive_desktop_statuswindow_transferingmessage_download_plural => Localize("clouddrive_desktop_statuswindow_transferingmessage_download_plural");

        public static string clouddrive_desktop_statuswindow_transferingmessage_failed => Localize("clouddrive_desktop_statuswindow_transferingmessage_failed");

        public static string clouddrive_desktop_statuswindow_transferingmessage_plural => Localize("clouddrive_desktop_statuswindow_transferingmessage_plural");

        public static string clouddrive_desktop_statuswindow_transferingmessage_plural_witherrors => Localize("clouddrive_desktop_statuswindow_transferingmessage_plural_witherrors");

        /// <summary>
        /// The separator is a key of its own, so even punctuation between message parts comes from
        /// the table and can differ per language.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_transferingmessage_separator => Localize("clouddrive_desktop_statuswindow_transferingmessage_separator");

        public static string clouddrive_desktop_statuswindow_transferingmessage_upload => Localize("clouddrive_desktop_statuswindow_transferingmessage_upload");

        public static string clouddrive_desktop_statuswindow_transferingmessage_upload_completed => Localize("clouddrive_desktop_statuswindow_transferingmessage_upload_completed");

        public static string clouddrive_desktop_statuswindow_transferingmessage_upload_plural => Localize("clouddrive_desktop_statuswindow_transferingmessage_upload_plural");

        public static string clouddrive_desktop_statuswindow_transferingmessage_witherrors => Localize("clouddrive_desktop_statuswindow_transferingmessage_witherrors");

        /// <summary>
        /// uploads_clearcompletedconfirmationtextmessage and the downloads_ version higher up are
        /// separate keys with parallel names.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_uploads_clearcompletedconfirmationtextmessage => Localize("clouddrive_desktop_statuswindow_uploads_clearcompletedconfirmationtextmessage");

        public static string clouddrive_desktop_statuswindow_uploads_emptytext => Localize("clouddrive_desktop_statuswindow_uploads_emptytext");

        public static string clouddrive_desktop_statuswindow_uploads_filesoption => Localize("clouddrive_desktop_statuswindow_uploads_filesoption");

        public static string clouddrive_desktop_statuswindow_uploads_folderoption => Localize("clouddrive_desktop_statuswindow_uploads_folderoption");

        public static string clouddrive_desktop_statuswindow_uploads_option => Localize("clouddrive_desktop_statuswindow_uploads_option");

        public static string clouddrive_desktop_statuswindow_uploadtabtitle => Localize("clouddrive_desktop_statuswindow_uploadtabtitle");

        public static string clouddrive_desktop_statuswindow_viewcolumntitle => Localize("clouddrive_desktop_statuswindow_viewcolumntitle");

        /// <summary>
        /// viewdownload_missingtitle and missingdescription are read separately. Nothing here tests
        /// whether a download is missing.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_viewdownload_missingdescription => Localize("clouddrive_desktop_statuswindow_viewdownload_missingdescription");

        public static string clouddrive_desktop_statuswindow_viewdownload_missingtitle => Localize("clouddrive_desktop_statuswindow_viewdownload_missingtitle");

        public static string clouddrive_desktop_statuswindow_viewonweb => Localize("clouddrive_desktop_statuswindow_viewonweb");

        public static string clouddrive_desktop_statuswindow_viewphotosonweblink => Localize("clouddrive_desktop_statuswindow_viewphotosonweblink");

        /// <summary>
        /// The stub_installer keys are read through the same Localize path as the rest. They depend
        /// on the same bundle resources and the same App.LanguageOverride value.
        /// </summary>
        public static string clouddrive_desktop_stub_installer_appnotlaunched => Localize("clouddrive_desktop_stub_installer_appnotlaunched");

        public static string clouddrive_desktop_stub_installer_appnotlaunchedheader => Localize("clouddrive_desktop_stub_installer_appnotlaunchedheader");

        public static string clouddrive_desktop_stub_installer_calculating_disk_space => Localize("clouddrive_desktop_stub_installer_calculating_disk_space");

        public static string clouddrive_desktop_stub_installer_downloading_view_downloading => Localize("clouddrive_desktop_stub_installer_downloading_view_downloading");

        public static string clouddrive_desktop_stub_installer_error_connectivity_lost_message => Localize("clouddrive_desktop_stub_installer_error_connectivity_lost_message");

        public static string clouddrive_desktop_stub_installer_error_failed_to_get_remote_size_message => Localize("clouddrive_desktop_stub_installer_error_failed_to_get_remote_size_message");

        public static string clouddrive_desktop_stub_installer_installing_view_installing => Localize("clouddrive_desktop_stub_installer_installing_view_installing");

        public static string clouddrive_desktop_stub_installer_launching => Localize("clouddrive_desktop_stub_installer_launching");

        /// <summary>
        /// Not-enough-space messages exist under mac and win prefixes, two distinct keys with no
        /// platform test made here.
        /// </summary>
        public static string clouddrive_desktop_stub_installer_mac_error_not_enough_available_space_message => Localize("clouddrive_desktop_stub_installer_mac_error_not_enough_available_space_message");

        public static string clouddrive_desktop_stub_installer_prompt_cancel_download_message => Localize("clouddrive_desktop_stub_installer_prompt_cancel_download_message");

        public static string clouddrive_desktop_stub_installer_saved_to_network_drive_error_message => Localize("clouddrive_desktop_stub_installer_saved_to_network_drive_error_message");

        public static string clouddrive_desktop_stub_installer_splash_view_h2 => Localize("clouddrive_desktop_stub_installer_splash_view_h2");

        public static string clouddrive_desktop_stub_installer_too_many_retries => Localize("clouddrive_desktop_stub_installer_too_many_retries");

        public static string clouddrive_desktop_stub_installer_too_many_retries_title => Localize("clouddrive_desktop_stub_installer_too_many_retries_title");

        public static string clouddrive_desktop_stub_installer_validationerrordetail => Localize("clouddrive_desktop_stub_installer_validationerrordetail");

        public static string clouddrive_desktop_stub_installer_validationerrorheader => Localize("clouddrive_desktop_stub_installer_validationerrorheader");

        public static string clouddrive_desktop_stub_installer_verifying => Localize("clouddrive_desktop_stub_installer_verifying");

        public static string clouddrive_desktop_stub_installer_welcome_view_welcome => Localize("clouddrive_desktop_stub_installer_welcome_view_welcome");

        public static string clouddrive_desktop_stub_installer_win_error_not_enough_available_space_message => Localize("clouddrive_desktop_stub_installer_win_error_not_enough_available_space_message");

        public static string clouddrive_desktop_stub_installer_win_error_os_version_message => Localize("clouddrive_desktop_stub_installer_win_error_os_version_message");

        public static string clouddrive_desktop_stub_installer_win_error_os_version_title => Localize("clouddrive_desktop_stub_installer_win_error_os_version_title");

        public static string clouddrive_desktop_stub_installer_window_title => Localize("clouddrive_desktop_stub_installer_window_title");

        /// <summary>
        /// The stubupdater notfound keys are a title and message pair.
        /// </summary>
        public static string clouddrive_desktop_stubupdater_notfound_message => Localize("clouddrive_desktop_stubupdater_notfound_message");

        public static string clouddrive_desktop_stubupdater_notfound_title => Localize("clouddrive_desktop_stubupdater_notfound_title");

        /// <summary>
        /// The syncdeprecationbanner header and description are two lookups, separate from the
        /// sync_to_backup_migration banner keys near the end.
        /// </summary>
        public static string clouddrive_desktop_syncdeprecationbanner_description => Localize("clouddrive_desktop_syncdeprecationbanner_description");

        public static string clouddrive_desktop_syncdeprecationbanner_header => Localize("clouddrive_desktop_syncdeprecationbanner_header");

        public static string clouddrive_desktop_syncfolder_changedetail => Localize("clouddrive_desktop_syncfolder_changedetail");

        public static string clouddrive_desktop_syncfolder_changetitle => Localize("clouddrive_desktop_syncfolder_changetitle");

        public static string clouddrive_desktop_syncfolder_info => Localize("clouddrive_desktop_syncfolder_info");

        /// <summary>
        /// The syncingwindow column titles are separate keys from the statuswindow column titles of
        /// the same names.
        /// </summary>
        public static string clouddrive_desktop_syncingwindow_filenamecolumntitle => Localize("clouddrive_desktop_syncingwindow_filenamecolumntitle");

        public static string clouddrive_desktop_syncingwindow_sizecolumntitle => Localize("clouddrive_desktop_syncingwindow_sizecolumntitle");

        public static string clouddrive_desktop_syncingwindow_statuscolumntitle => Localize("clouddrive_desktop_syncingwindow_statuscolumntitle");

        public static string clouddrive_desktop_syncingwindow_timeremainingcolumntitle => Localize("clouddrive_desktop_syncingwindow_timeremainingcolumntitle");

        public static string clouddrive_desktop_syncingwindow_title => Localize("clouddrive_desktop_syncingwindow_title");

        public static string clouddrive_desktop_syncingwindow_waitingtimeremaingtext => Localize("clouddrive_desktop_syncingwindow_waitingtimeremaingtext");

        public static string clouddrive_desktop_syncwindow_cantsyncfailedcount => Localize("clouddrive_desktop_syncwindow_cantsyncfailedcount");

        public static string clouddrive_desktop_syncwindow_cantsyncprotectedfolder => Localize("clouddrive_desktop_syncwindow_cantsyncprotectedfolder");

        public static string clouddrive_desktop_syncwindow_failedtosync => Localize("clouddrive_desktop_syncwindow_failedtosync");

        public static string clouddrive_desktop_syncwindow_foldertooltip => Localize("clouddrive_desktop_syncwindow_foldertooltip");

        public static string clouddrive_desktop_syncwindow_nonetwork => Localize("clouddrive_desktop_syncwindow_nonetwork");

        public static string clouddrive_desktop_syncwindow_pausesync => Localize("clouddrive_desktop_syncwindow_pausesync");

        public static string clouddrive_desktop_syncwindow_recentchanged => Localize("clouddrive_desktop_syncwindow_recentchanged");

        public static string clouddrive_desktop_syncwindow_resumesync => Localize("clouddrive_desktop_syncwindow_resumesync");

        public static string clouddrive_desktop_syncwindow_serviceunavailable => Localize("clouddrive_desktop_syncwindow_serviceunavailable");

        public static string clouddrive_desktop_syncwindow_settings => Localize("clouddrive_desktop_syncwindow_settings");

        /// <summary>
        /// The five specialmessage keys are alternatives for one message slot. The reader selects
        /// by condition, since Localize sees none.
        /// </summary>
        public static string clouddrive_desktop_syncwindow_specialmessage_nointernetconnection => Localize("clouddrive_desktop_syncwindow_specialmessage_nointernetconnection");

        public static string clouddrive_desktop_syncwindow_specialmessage_overquota => Localize("clouddrive_desktop_syncwindow_specialmessage_overquota");

        public static string clouddrive_desktop_syncwindow_specialmessage_overquotamanagestorage => Localize("clouddrive_desktop_syncwindow_specialmessage_overquotamanagestorage");

        public static string clouddrive_desktop_syncwindow_specialmessage_overquotaunlimitedphotos => Localize("clouddrive_desktop_syncwindow_specialmessage_overquotaunlimitedphotos");

        public static string clouddrive_desktop_syncwindow_specialmessage_serviceunavailable => Localize("clouddrive_desktop_syncwindow_specialmessage_serviceunavailable");

        public static string clouddrive_desktop_syncwindow_statussyncing => Localize("clouddrive_desktop_syncwindow_statussyncing");

        public static string clouddrive_desktop_syncwindow_statustooltip => Localize("clouddrive_desktop_syncwindow_statustooltip");

        public static string clouddrive_desktop_syncwindow_synccomplete => Localize("clouddrive_desktop_syncwindow_synccomplete");

        public static string clouddrive_desktop_syncwindow_syncingerrors => Localize("clouddrive_desktop_syncwindow_syncingerrors");

        /// <summary>
        /// syncingitems and syncingitems_plural are singular and plural forms, chosen by the
        /// reader.
        /// </summary>
        public static string clouddrive_desktop_syncwindow_syncingitems => Localize("clouddrive_desktop_syncwindow_syncingitems");

        public static string clouddrive_desktop_syncwindow_syncingitems_plural => Localize("clouddrive_desktop_syncwindow_syncingitems_plural");

        public static string clouddrive_desktop_syncwindow_syncpaused => Localize("clouddrive_desktop_syncwindow_syncpaused");

        public static string clouddrive_desktop_syncwindow_webtooltip => Localize("clouddrive_desktop_syncwindow_webtooltip");

        /// <summary>
        /// The terabytes label completes the unit set. Choosing the unit for a given byte count
        /// happens where sizes are formatted.
        /// </summary>
        public static string clouddrive_desktop_terabytes => Localize("clouddrive_desktop_terabytes");

        public static string clouddrive_desktop_title => Localize("clouddrive_desktop_title");

        /// <summary>
        /// The hover tooltip keys split into singular and plural for completed items and errors,
        /// plus one remaining key.
        /// </summary>
        public static string clouddrive_desktop_tooltip_hover_plural_completed => Localize("clouddrive_desktop_tooltip_hover_plural_completed");

        public static string clouddrive_desktop_tooltip_hover_plural_errors => Localize("clouddrive_desktop_tooltip_hover_plural_errors");

        public static string clouddrive_desktop_tooltip_hover_remaining => Localize("clouddrive_desktop_tooltip_hover_remaining");

        public static string clouddrive_desktop_tooltip_hover_singular_completed => Localize("clouddrive_desktop_tooltip_hover_singular_completed");

        public static string clouddrive_desktop_tooltip_hover_singular_error => Localize("clouddrive_desktop_tooltip_hover_singular_error");

        public static string clouddrive_desktop_unlimitedphotos => Localize("clouddrive_desktop_unlimitedphotos");

        /// <summary>
        /// unsupported_osversion_title is shared, while its messages are split into mac_ and win_
        /// keys, a title plus two platform messages.
        /// </summary>
        public static string clouddrive_desktop_unsupported_osversion_title => Localize("clouddrive_desktop_unsupported_osversion_title");

        /// <summary>
        /// The update_available keys give a title, message and two button texts. Reading them
        /// changes no update state.
        /// </summary>
        public static string clouddrive_desktop_update_available_message => Localize("clouddrive_desktop_update_available_message");

        public static string clouddrive_desktop_update_available_notnow => Localize("clouddrive_desktop_update_available_notnow");

        public static string clouddrive_desktop_update_available_title => Localize("clouddrive_desktop_update_available_title");

        public static string clouddrive_desktop_update_available_updatenow => Localize("clouddrive_desktop_update_available_updatenow");

        /// <summary>
        /// The upload_statuswindow keys include a statusdownloading entry despite the upload
        /// prefix. It is matched by its exact key like any other.
        /// </summary>
        public static string clouddrive_desktop_upload_statuswindow_statusdownloading => Localize("clouddrive_desktop_upload_statuswindow_statusdownloading");

        public static string clouddrive_desktop_upload_statuswindow_statusignored => Localize("clouddrive_desktop_upload_statuswindow_statusignored");

        public static string clouddrive_desktop_upload_statuswindow_statusskipped => Localize("clouddrive_desktop_upload_statuswindow_statusskipped");

        public static string clouddrive_desktop_upload_statuswindow_statusuploading => Localize("clouddrive_desktop_upload_statuswindow_statusuploading");

        public static string clouddrive_desktop_view => Localize("clouddrive_desktop_view");

        /// <summary>
        /// The welcomeview plan keys mirror the folderselectview ones but are separate entries.
        /// </summary>
        public static string clouddrive_desktop_welcomeview_content => Localize("clouddrive_desktop_welcomeview_content");

        public static string clouddrive_desktop_welcomeview_limited_withoutplan => Localize("clouddrive_desktop_welcomeview_limited_withoutplan");

        public static string clouddrive_desktop_welcomeview_limited_withplan => Localize("clouddrive_desktop_welcomeview_limited_withplan");

        public static string clouddrive_desktop_welcomeview_next => Localize("clouddrive_desktop_welcomeview_next");

        public static string clouddrive_desktop_welcomeview_title => Localize("clouddrive_desktop_welcomeview_title");

        public static string clouddrive_desktop_welcomeview_unlimitedeverything => Localize("clouddrive_desktop_welcomeview_unlimitedeverything");

        public static string clouddrive_desktop_welcomeview_unlimitedphotos => Localize("clouddrive_desktop_welcomeview_unlimitedphotos");

        /// <summary>
        /// The welcomewindow body comes as body, body_top and body_bottom, three keys that the
        /// reader combines as needed.
        /// </summary>
        public static string clouddrive_desktop_welcomewindow_body => Localize("clouddrive_desktop_welcomewindow_body");

        public static string clouddrive_desktop_welcomewindow_body_bottom => Localize("clouddrive_desktop_welcomewindow_body_bottom");

        public static string clouddrive_desktop_welcomewindow_body_top => Localize("clouddrive_desktop_welcomewindow_body_top");

        public static string clouddrive_desktop_welcomewindow_gotit => Localize("clouddrive_desktop_welcomewindow_gotit");

        public static string clouddrive_desktop_welcomewindow_header => Localize("clouddrive_desktop_welcomewindow_header");

        public static string clouddrive_desktop_welcomewindow_header_left => Localize("clouddrive_desktop_welcomewindow_header_left");

        public static string clouddrive_desktop_welcomewindow_learnmore => Localize("clouddrive_desktop_welcomewindow_learnmore");

        /// <summary>
        /// The win_ prefixed keys here have mac_ counterparts higher up, and neither set is
        /// filtered by platform.
        /// </summary>
        public static string clouddrive_desktop_win_notification_statuswindowclosedfirsttime_message => Localize("clouddrive_desktop_win_notification_statuswindowclosedfirsttime_message");

        public static string clouddrive_desktop_win_onboard_noautosave_confirmation_body => Localize("clouddrive_desktop_win_onboard_noautosave_confirmation_body");

        public static string clouddrive_desktop_win_unsupported_osversion_message => Localize("clouddrive_desktop_win_unsupported_osversion_message");

        public static string clouddrive_desktop_yes => Localize("clouddrive_desktop_yes");

        /// <summary>
        /// The youraccount keys separate prime and nonprime storage tooltips. Which applies is not
        /// known to this class.
        /// </summary>
        public static string clouddrive_desktop_youraccount_lastupdatedformat => Localize("clouddrive_desktop_youraccount_lastupdatedformat");

        public static string clouddrive_desktop_youraccount_nonprimecustomers_storagetooltip => Localize("clouddrive_desktop_youraccount_nonprimecustomers_storagetooltip");

        public static string clouddrive_desktop_youraccount_primecustomers_storagetooltip => Localize("clouddrive_desktop_youraccount_primecustomers_storagetooltip");

        public static string clouddrive_desktop_youraccount_primecustomers_storagetooltip_subtext => Localize("clouddrive_desktop_youraccount_primecustomers_storagetooltip_subtext");

        public static string clouddrive_desktop_youraccount_primephotos_plan => Localize("clouddrive_desktop_youraccount_primephotos_plan");

        public static string clouddrive_desktop_youraccount_upgradenow_buttontitle => Localize("clouddrive_desktop_youraccount_upgradenow_buttontitle");

        public static string clouddrive_desktop_youraccount_usageformat => Localize("clouddrive_desktop_youraccount_usageformat");

        public static string clouddrive_desktop_youraccount_yourstoragetitle => Localize("clouddrive_desktop_youraccount_yourstoragetitle");

        /// <summary>
        /// yourprimeaccount_usageformat differs from youraccount_usageformat by prefix and is a
        /// separate key.
        /// </summary>
        public static string clouddrive_desktop_yourprimeaccount_usageformat => Localize("clouddrive_desktop_yourprimeaccount_usageformat");



        /// <summary>
        /// From here the properties no longer follow alphabetical key order, so finding a key means
        /// searching for its name. Each one is still a single Localize call.
        /// </summary>
        public static string clouddrive_desktop_scheduledbackupitem_lastupdatedtime => Localize("clouddrive_desktop_scheduledbackupitem_lastupdatedtime");

        /// <summary>
        /// The sync_to_backup_migration banner keys use underscores between words, while the
        /// synctobackupmigration keys just below do not. The two spellings are different keys and
        /// each must match its table entry.
        /// </summary>
        public static string clouddrive_desktop_sync_to_backup_migration_banner_title => Localize("clouddrive_desktop_sync_to_backup_migration_banner_title");

        public static string clouddrive_desktop_sync_to_backup_migration_banner_description_deprecation => Localize("clouddrive_desktop_sync_to_backup_migration_banner_description_deprecation");

        public static string clouddrive_desktop_sync_to_backup_migration_banner_description_migration => Localize("clouddrive_desktop_sync_to_backup_migration_banner_description_migration");

        public static string clouddrive_desktop_sync_to_backup_migration_banner_link => Localize("clouddrive_desktop_sync_to_backup_migration_banner_link");
        /// <summary>
        /// The migration confirmation key is read like the others. The absent blank line before it
        /// changes nothing in how it is compiled or looked up.
        /// </summary>
        public static string clouddrive_desktop_synctobackupmigrationconfirmation => Localize("clouddrive_desktop_synctobackupmigrationconfirmation");

        public static string clouddrive_desktop_synctobackupmigration_fail_title => Localize("clouddrive_desktop_synctobackupmigration_fail_title");

        public static string clouddrive_desktop_synctobackupmigration_sync_in_progress_warning => Localize("clouddrive_desktop_synctobackupmigration_sync_in_progress_warning");

        /// <summary>
        /// Fail and success outcomes each have a title and description key, and the reader selects
        /// by result.
        /// </summary>
        public static string clouddrive_desktop_synctobackupmigration_fail_description => Localize("clouddrive_desktop_synctobackupmigration_fail_description");

        public static string clouddrive_desktop_synctobackupmigration_success_title => Localize("clouddrive_desktop_synctobackupmigration_success_title");

        public static string clouddrive_desktop_synctobackupmigration_success_description => Localize("clouddrive_desktop_synctobackupmigration_success_description");

        public static string clouddrive_desktop_synctobackupmigration_failure_dialog_feedback_text => Localize("clouddrive_desktop_synctobackupmigration_failure_dialog_feedback_text");

        /// <summary>
        /// cloudoperationunsuccessful has a short and a long form, following the errorshort and
        /// errorlong pattern of the status window keys.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_errorshort_cloudoperationunsuccessful => Localize("clouddrive_desktop_statuswindow_errorshort_cloudoperationunsuccessful");

        public static string clouddrive_desktop_statuswindow_errorlong_cloudoperationunsuccessful => Localize("clouddrive_desktop_statuswindow_errorlong_cloudoperationunsuccessful");

        /// <summary>
        /// The key contains a doubled underscore after support. It is matched exactly, so the table
        /// entry needs the same doubled underscore.
        /// </summary>
        public static string clouddrive_desktop_added_support__for_different_fileformats_uploads => Localize("clouddrive_desktop_added_support__for_different_fileformats_uploads");

        /// <summary>
        /// The ftue parent and child folder warnings each have title and message keys, and there is
        /// also a plain child_folder_warning key, five entries in all.
        /// </summary>
        public static string clouddrive_desktop_ftue_parent_folder_warning_title => Localize("clouddrive_desktop_ftue_parent_folder_warning_title");

        public static string clouddrive_desktop_ftue_child_folder_warning => Localize("clouddrive_desktop_ftue_child_folder_warning");

        public static string clouddrive_desktop_ftue_parent_folder_warning_message => Localize("clouddrive_desktop_ftue_parent_folder_warning_message");

        public static string clouddrive_desktop_ftue_child_folder_warning_title => Localize("clouddrive_desktop_ftue_child_folder_warning_title");

        public static string clouddrive_desktop_ftue_child_folder_warning_message => Localize("clouddrive_desktop_ftue_child_folder_warning_message");

        /// <summary>
        /// The sqlite3 error dialog title and message are looked up the same way as any other key.
        /// The text itself comes from the strings table.
        /// </summary>
        public static string clouddrive_desktop_sqlite3_error_dialog_title => Localize("clouddrive_desktop_sqlite3_error_dialog_title");

        public static string clouddrive_desktop_sqlite3_error_dialog_message => Localize("clouddrive_desktop_sqlite3_error_dialog_message");

        public static string clouddrive_desktop_ftue_remove_folder_dialog_title => Localize("clouddrive_desktop_ftue_remove_folder_dialog_title");

        public static string clouddrive_desktop_ftue_remove_folder_dialog_body => Localize("clouddrive_desktop_ftue_remove_folder_dialog_body");

        /// <summary>
        /// The upsell keys cover a banner and a modal, each needing its own title and description
        /// entries.
        /// </summary>
        public static string clouddrive_desktop_upsell_title => Localize("clouddrive_desktop_upsell_title");

        public static string clouddrive_desktop_upsell_description => Localize("clouddrive_desktop_upsell_description");

        public static string clouddrive_desktop_upsell_buy_button => Localize("clouddrive_desktop_upsell_buy_button");

        public static string clouddrive_desktop_upsell_cancel_button => Localize("clouddrive_desktop_upsell_cancel_button");

        public static string clouddrive_desktop_upsell_modal_title => Localize("clouddrive_desktop_upsell_modal_title");

        public static string clouddrive_desktop_upsell_modal_description => Localize("clouddrive_desktop_upsell_modal_description");

        /// <summary>
        /// The upload_settings group holds labels for a settings screen. No setting is read or
        /// stored here.
        /// </summary>
        public static string clouddrive_desktop_upload_settings_title => Localize("clouddrive_desktop_upload_settings_title");

        public static string clouddrive_desktop_upload_settings_backup_photos_checkbox => Localize("clouddrive_desktop_upload_settings_backup_photos_checkbox");

        public static string clouddrive_desktop_upload_settings_backup_videos_checkbox => Localize("clouddrive_desktop_upload_settings_backup_videos_checkbox");

        public static string clouddrive_desktop_upload_settings_skip_duplicates_option_title => Localize("clouddrive_desktop_upload_settings_skip_duplicates_option_title");

        public static string clouddrive_desktop_upload_settings_skip_duplicates_option_subtitle => Localize("clouddrive_desktop_upload_settings_skip_duplicates_option_subtitle");

        public static string clouddrive_desktop_upload_settings_file_name_conflicts_title => Localize("clouddrive_desktop_upload_settings_file_name_conflicts_title");

        /// <summary>
        /// Four conflict options are listed here (auto rename, ignore, replace, ask). They parallel
        /// the statuswindow_scheduleconfiguration_filenameconflict keys but are separate entries.
        /// </summary>
        public static string clouddrive_desktop_upload_settings_file_name_conflicts_auto_rename_option => Localize("clouddrive_desktop_upload_settings_file_name_conflicts_auto_rename_option");

        public static string clouddrive_desktop_upload_settings_file_name_conflicts_ignore_option => Localize("clouddrive_desktop_upload_settings_file_name_conflicts_ignore_option");

        public static string clouddrive_desktop_upload_settings_file_name_conflicts_replace_option => Localize("clouddrive_desktop_upload_settings_file_name_conflicts_replace_option");

        public static string clouddrive_desktop_upload_settings_file_name_conflicts_ask_option => Localize("clouddrive_desktop_upload_settings_file_name_conflicts_ask_option");

        /// <summary>
        /// The remaining-time messages are one per unit, minutes, hours, seconds and days. For 90
        /// seconds the reader decides between the seconds and minutes message.
        /// </summary>
        public static string clouddrive_desktop_minutes_remaining_message => Localize("clouddrive_desktop_minutes_remaining_message");

        public static string clouddrive_desktop_hours_remaining_message => Localize("clouddrive_desktop_hours_remaining_message");

        public static string clouddrive_desktop_seconds_remaining_message => Localize("clouddrive_desktop_seconds_remaining_message");

        public static string clouddrive_desktop_days_remaining_message => Localize("clouddrive_desktop_days_remaining_message");

        /// <summary>
        /// Singular and plural uploading messages are separate keys, chosen by the reader from the
        /// item count.
        /// </summary>
        public static string clouddrive_desktop_uploading_item_singular_message => Localize("clouddrive_desktop_uploading_item_singular_message");

        public static string clouddrive_desktop_uploading_item_plural_message => Localize("clouddrive_desktop_uploading_item_plural_message");

        public static string clouddrive_desktop_calculating_time_remaining_message => Localize("clouddrive_desktop_calculating_time_remaining_message");

        public static string clouddrive_desktop_verifying_files_message => Localize("clouddrive_desktop_verifying_files_message");

        public static string clouddrive_desktop_paused_message => Localize("clouddrive_desktop_paused_message");

        /// <summary>
        /// storage_usage_value and prime_storage_usage_value are two variants. The account kind
        /// that picks one is not known here.
        /// </summary>
        public static string clouddrive_desktop_storage_usage_label => Localize("clouddrive_desktop_storage_usage_label");

        public static string clouddrive_desktop_storage_usage_value => Localize("clouddrive_desktop_storage_usage_value");

        public static string clouddrive_desktop_prime_storage_usage_value => Localize("clouddrive_desktop_prime_storage_usage_value");

        public static string clouddrive_desktop_menu_open_photos_on_web_button => Localize("clouddrive_desktop_menu_open_photos_on_web_button");

        public static string clouddrive_desktop_scheduled_backups_title => Localize("clouddrive_desktop_scheduled_backups_title");

        public static string clouddrive_desktop_cloud_backups_title => Localize("clouddrive_desktop_cloud_backups_title");

        /// <summary>
        /// The drag-and-drop button title and text are two keys, separate from the older dragdrop_
        /// keys higher up.
        /// </summary>
        public static string clouddrive_desktop_drag_and_drop_add_back_up_button_title => Localize("clouddrive_desktop_drag_and_drop_add_back_up_button_title");

        public static string clouddrive_desktop_drag_and_drop_text => Localize("clouddrive_desktop_drag_and_drop_text");

        public static string clouddrive_desktop_paused_on_text => Localize("clouddrive_desktop_paused_on_text");

        public static string clouddrive_desktop_uploaded => Localize("clouddrive_desktop_uploaded");

        public static string clouddrive_desktop_complete => Localize("clouddrive_desktop_complete");

        /// <summary>
        /// bytes_abbreviation is a different key from the full bytes label higher up, so the two
        /// can differ per language.
        /// </summary>
        public static string clouddrive_desktop_bytes_abbreviation => Localize("clouddrive_desktop_bytes_abbreviation");

        public static string clouddrive_desktop_auto_upload_toggle_text => Localize("clouddrive_desktop_auto_upload_toggle_text");

        public static string clouddrive_desktop_dragdrop_drop_files_text => Localize("clouddrive_desktop_dragdrop_drop_files_text");

        /// <summary>
        /// The _plural warning variants pair with the singular schedules warnings higher up. A
        /// table needs both forms for every language.
        /// </summary>
        public static string clouddrive_desktop_schedules_overlappingfolder_warningmessage_plural => Localize("clouddrive_desktop_schedules_overlappingfolder_warningmessage_plural");

        public static string clouddrive_desktop_schedules_restrictedfolder_warningmessage_plural => Localize("clouddrive_desktop_schedules_restrictedfolder_warningmessage_plural");

        public static string clouddrive_desktop_schedules_warningmessage_folders_not_backedup => Localize("clouddrive_desktop_schedules_warningmessage_folders_not_backedup");

        public static string clouddrive_desktop_schedules_warningmessage_only_drop_folders => Localize("clouddrive_desktop_schedules_warningmessage_only_drop_folders");

        public static string clouddrive_desktop_auto_upload_toggle_subtitle_text => Localize("clouddrive_desktop_auto_upload_toggle_subtitle_text");

        /// <summary>
        /// The schedules item tooltip keys are five separate entries, including an on and off pair
        /// for auto upload.
        /// </summary>
        public static string clouddrive_desktop_schedules_item_tooltip_items_uploaded => Localize("clouddrive_desktop_schedules_item_tooltip_items_uploaded");

        public static string clouddrive_desktop_schedules_item_tooltip_autoupload_on => Localize("clouddrive_desktop_schedules_item_tooltip_autoupload_on");

        public static string clouddrive_desktop_schedules_item_tooltip_autoupload_off => Localize("clouddrive_desktop_schedules_item_tooltip_autoupload_off");

        public static string clouddrive_desktop_schedules_item_tooltip_backupto => Localize("clouddrive_desktop_schedules_item_tooltip_backupto");

        public static string clouddrive_desktop_schedules_item_tooltip_number_completed => Localize("clouddrive_desktop_schedules_item_tooltip_number_completed");

        /// <summary>
        /// Folder and file open tooltips are separate keys. Localize returns text and opens
        /// nothing.
        /// </summary>
        public static string clouddrive_desktop_tooltip_open_local_folder => Localize("clouddrive_desktop_tooltip_open_local_folder");

        public static string clouddrive_desktop_tooltip_open_local_file => Localize("clouddrive_desktop_tooltip_open_local_file");

        public static string clouddrive_desktop_auto_upload_toggle_tooltip_text => Localize("clouddrive_desktop_auto_upload_toggle_tooltip_text");

        /// <summary>
        /// The three uploads popup menu labels are plain lookups read afresh on each access.
        /// </summary>
        public static string clouddrive_desktop_uploads_popupmenu_edit_settings => Localize("clouddrive_desktop_uploads_popupmenu_edit_settings");

        public static string clouddrive_desktop_uploads_popupmenu_open_folder => Localize("clouddrive_desktop_uploads_popupmenu_open_folder");

        /// <summary>
        /// The last key in the alphabetically unordered block, read through Localize like every
        /// other property.
        /// </summary>
        public static string clouddrive_desktop_uploads_popupmenu_stop_upload => Localize("clouddrive_desktop_uploads_popupmenu_stop_upload");
        


    /// <summary>
    /// Still a member of Strings despite its indentation, since the class's closing brace comes
    /// after it. Its key differs from scheduledbackupitem_lastupdatedtime, so both need their own
    /// entries.
    /// </summary>
    public static string clouddrive_desktop_scheduledbackupitem_updatedtime => Localize("clouddrive_desktop_scheduledbackupitem_updatedtime");
    }

}
