/*
 * Abstract base for the drive window's tabs. It holds the IsSelected and TabState properties with
 * change notifications, and leaves filtering, tab state updates and selection handling to
 * subclasses.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public abstract class TabScreenViewModel : ReactiveLiteObject
    {
        private readonly CompositeDisposable _scope;
        private bool _isSelected;
        private DriveWindowTabState _tabState;

        public abstract void SetFilter(TransferItemFilter filter);

        protected TabScreenViewModel([AssertNotNull]ISchedulers schedulers)
        {
            Schedulers = schedulers;
            _scope = new CompositeDisposable();
        }

        protected ISchedulers Schedulers { get; private set; }

        /// <summary>
        /// Not called from the constructor, so a subclass must call it for HandleSelectedScreen to
        /// follow IsSelected. The handler then runs on the task-pool scheduler, not on the UI
        /// thread.
        /// </summary>
        protected virtual void WireEvents()
        {
            this.ObservableForPropertyValue(t => t.IsSelected)
                .ObserveOn(Schedulers.TaskpoolScheduler)
                .Do(HandleSelectedScreen)
                .WithScope(_scope);
        }

        protected abstract void HandleSelectedScreen(bool isSelected);

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        protected abstract void UpdateTabState();

        public virtual DriveWindowTabState TabState
        {
            get => _tabState;
            set => this.RaiseAndSetIfChanged(ref _tabState, value);
        }
    }
}
