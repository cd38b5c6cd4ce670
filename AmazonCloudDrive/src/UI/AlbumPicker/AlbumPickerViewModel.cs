/*
 * Holds the albums shown in the album picker: it loads them from the node service into a list kept
 * sorted by creation date, and filters that list by title text. Each album view model is also kept
 * in a static map by node id, so that batched cover-ready events from the cloud drive event stream
 * can update that album's covers on the main thread. One lock object guards the sorted list and is
 * registered with the binding operations for collection synchronization. That lock is taken around
 * loading, filtering and cover updates. Disposing ends the event subscription and empties the
 * collections.
 */
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.UI.Helpers;
using NullGuard;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using AllowNullAttribute = NullGuard.AllowNullAttribute;

namespace Amazon.CloudDrive.UI.AlbumPicker
{
    public class AlbumPickerViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// Passed as the limit to IsFuzzyMatch for each filter word, while title words shorter than
        /// MinWordLengthForFuzzing never fuzzy-match, so a two-letter word like "of" can match only
        /// through the title prefix check.
        /// </summary>
        private const int MaxFilterFuzzyScore = 2;
        private const int MinWordLengthForFuzzing = 3;

        private readonly INodeService _nodeService;

        /// <summary>
        /// Orders oldest first by DateCreated; the null-forgiving operators hold because the
        /// AlbumMetadataViewModel constructor throws on null metadata and otherwise sets it.
        /// </summary>
        private static readonly IComparer<AlbumMetadataViewModel> SortByDateCreatedAsc =
            new ExpressionComparer<AlbumMetadataViewModel>(
                (a, b) => a.AlbumMetadata!.DateCreated.CompareTo(b.AlbumMetadata!.DateCreated));

        private readonly object _albumsLock;
        /// <summary>
        /// Static, so every picker instance shares it; LoadAlbums overwrites entries per node id
        /// without removing entries from earlier loads, and Dispose on any instance clears it for
        /// all.
        /// </summary>
        private static readonly IDictionary<string, AlbumMetadataViewModel> AlbumsMap = new Dictionary<string, AlbumMetadataViewModel>();

        private string? _filterText;
        private bool _refreshing;
        private CompositeDisposable? _scope;

        [ExcludeFromCodeCoverage]
        public AlbumPickerViewModel(INodeService nodeService, IBindingOperations bindingOperations,
            IObservable<ICloudDriveEvent> cloudDriveEvents, ISchedulers schedulers)
        {
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
            if (bindingOperations == null) throw new ArgumentNullException(nameof(bindingOperations));
            if (cloudDriveEvents == null) throw new ArgumentNullException(nameof(cloudDriveEvents));
            if (schedulers == null) throw new ArgumentNullException(nameof(schedulers));

            _albumsLock = new object();

            _nodeService = nodeService;

            Albums = new SortedObservableCollection<AlbumMetadataViewModel>(SortByDateCreatedAsc);
            SelectedAlbums = [];
            SelectedAlbums.CollectionChanged += OnSelectedAlbumsChanged;

            // Registering the lock with the binding layer makes bound views take _albumsLock when
            // they read Albums, which LoadAlbums may change from a pool thread after its awaited
            // fetch.
            InvokeOnMainThread(() => bindingOperations.EnableCollectionSynchronization(Albums, _albumsLock));

            WireEvents(cloudDriveEvents, schedulers);
        }

        [ExcludeFromCodeCoverage]
        private void OnSelectedAlbumsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Call RaisePropertyChanged when adding/removing an item
            RaisePropertyChanged(nameof(SelectedAlbums));
        }

        [ExcludeFromCodeCoverage]
        public SortedObservableCollection<AlbumMetadataViewModel> Albums { get; private set; }

        [ExcludeFromCodeCoverage]
        public ObservableCollection<AlbumMetadataViewModel>? SelectedAlbums { get; private set; }

        [AllowNull]
        [ExcludeFromCodeCoverage]
        public string FilterText
        {
            get => _filterText!;
            // The value is trimmed before comparison, so " Trip " after "Trip" counts as no change
            // and raises nothing; null stays null.
            set => this.RaiseAndSetIfChanged(ref _filterText, value?.Trim());
        }

        [ExcludeFromCodeCoverage]
        public bool Refreshing
        {
            get => _refreshing;
            set => this.RaiseAndSetIfChanged(ref _refreshing, value);
        }

        /// <summary>
        /// Refreshing is set around the fetch, and under the lock the whole list is replaced and
        /// the map entries are refreshed; if the fetch throws, Refreshing stays true and the
        /// existing albums are left as they were.
        /// </summary>
        public async Task LoadAlbums()
        {
            Refreshing = true;
            // ConfigureAwait(false) lets the rest run off the UI thread, which is why the list
            // changes below happen under _albumsLock.
            var albumMetadatas = await _nodeService.GetAllAlbumMetadata().ConfigureAwait(false);

            lock (_albumsLock)
            {
                Albums.Clear();
                foreach (var albumMetadata in albumMetadatas)
                {
                    var amvm = new AlbumMetadataViewModel(albumMetadata);
                    Albums.Add(amvm);
                    AlbumsMap[albumMetadata.NodeId] = amvm;
                }
            }

            RaisePropertyChanged(nameof(Albums));
            Refreshing = false;
        }

        /// <summary>
        /// FilterText is stored first because IsInFilter reads that property, not the argument;
        /// matching albums are then copied into a new sorted collection, and Albums itself is not
        /// changed.
        /// </summary>
        public SortedObservableCollection<AlbumMetadataViewModel> ApplyFilter(string filterText)
        {
            if (filterText == null) throw new ArgumentNullException(nameof(filterText));

            var items = new SortedObservableCollection<AlbumMetadataViewModel>(SortByDateCreatedAsc);
            FilterText = filterText;

            lock (_albumsLock)
            {
                foreach (var album in Albums)
                {
                    if (IsInFilter(album))
                    {
                        items.Add(album);
                    }
                }
            }
            return items;
        }

        public bool IsInFilter(AlbumMetadataViewModel amvm)
        {
            if (amvm == null) throw new ArgumentNullException(nameof(amvm));

            // An empty or whitespace-only filter lets every album through.
            if (string.IsNullOrWhiteSpace(FilterText)) return true;

            // A title prefix match, ignoring case under the current culture, passes before any
            // word splitting; for example, filter "sum" matches title "Summer Trip".
            if (amvm.AlbumMetadata!.Title.StartsWith(FilterText, StringComparison.CurrentCultureIgnoreCase)) return true;

            // Otherwise the album passes if any filter word fuzzy-matches, within
            // MaxFilterFuzzyScore, any title word of at least MinWordLengthForFuzzing characters;
            // the filter words are split again on every call.
            return TextProcessing
                .GetWords(FilterText)
                .Any(filterWord => amvm.TitleWords!.Any(albumWord =>
                    albumWord!.Length >= MinWordLengthForFuzzing &&
                    filterWord.IsFuzzyMatch(albumWord, MaxFilterFuzzyScore)));
        }

        [ExcludeFromCodeCoverage]
        private void WireEvents(IObservable<ICloudDriveEvent> cloudDriveEvents, ISchedulers schedulers)
        {
            // Cover events are gathered for up to 3 seconds or 10 events, whichever comes first,
            // and empty windows are dropped; each batch is applied on the main thread under the
            // lock, and events whose node id is not in AlbumsMap are ignored, so covers arriving
            // before LoadAlbums has filled the map are not kept.
            _scope = new CompositeDisposable
                {
                    cloudDriveEvents
                        .OfType<AlbumCoversReadyEvent>()
                        .Buffer(TimeSpan.FromSeconds(3), 10)
                        .Where(events => events.Any())
                        .ObserveOn(schedulers.MainThreadScheduler)
                        .Subscribe(events =>
                        {
                            lock (_albumsLock)
                            {
                                foreach (var evt in events)
                                {
                                    if (AlbumsMap.TryGetValue(evt.AlbumNodeId, out var amvm))
                                    {
                                        amvm.Covers = evt.Covers;
                                    }
                                }
                            }
                        })
                };
        }

        [ExcludeFromCodeCoverage]
        protected override void Dispose(bool disposing)
        {
            // The subscription and collections are released only when disposing, while detaching
            // the selection handler and nulling the fields happen on both paths.
            if (disposing)
            {
                _scope?.Dispose();
                Albums?.Clear();
                SelectedAlbums?.Clear();
                AlbumsMap?.Clear();
            }
            if (SelectedAlbums != null)
            {
                SelectedAlbums.CollectionChanged -= OnSelectedAlbumsChanged;
                SelectedAlbums = null;
            }
            _scope = null;
            Albums = null!;
            base.Dispose(disposing);
        }
    }
}
