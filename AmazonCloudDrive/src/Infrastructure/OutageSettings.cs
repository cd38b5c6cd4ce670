/*
 * Serves outage settings from the settings database and signals changes through Changed. Both
 * values query the database on every read, with defaults of 1800 seconds and an empty Outages.
 * Each watcher notification pushes this instance to subscribers before the base handler runs.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using System.Reactive.Subjects;
    using Database;

    public class OutageSettings : ReloadSettingsOnChange, IOutageSettings
    {
        public const string SettingsFile = "outage-settings.json";

        private readonly ISettingsDatabase _db;
        private readonly Subject<IOutageSettings> _changed;

        public OutageSettings(ISettingsDatabase db)
        {
            if (db == null) throw new ArgumentNullException(nameof(db), "[NullGuard] db is null.");

            _db = db;
            _changed = new Subject<IOutageSettings>();

            SetupWatcher(_db);
        }

        public IObservable<IOutageSettings> Changed => _changed;

        public int RefreshIntervalInSeconds => _db.Get("refresh_interval_secs", 30 * 60);

        public Outages Outages => _db.Get("outages", new Outages());

        protected override void WatcherChangedAction()
        {
            _changed.OnNext(this);
            base.WatcherChangedAction();
        }
    }
}
