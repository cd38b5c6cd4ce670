/*
 * Lists the top-level items of a Photos library, either through the MediaLibrary framework or,
 * when that cannot be used, through the library's contents folders. GetTopLevelItems hands out the
 * task behind _tcs and starts LoadPhotoLibrary. Loading walks through media sources, then the root
 * group, then the media objects. At each step whose value is not loaded yet, it registers a
 * key-value observer that resumes the chain when the property changes. The last step completes
 * _tcs with the deduplicated media files followed by the library folder itself. _tcs and
 * _currentDirectoryPath are shared by all these steps, so only one library path can be enumerated
 * at a time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Foundation;
using MediaLibrary;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class PhotoLibraryEnumerator : IFileSystemEnumerator, IDisposable
    {
        private readonly IPhotoLibraryService _photoLibraryService;
        private readonly IFileSystem _fileSystem;
        private readonly ILogger _logger;

        /// <summary>
        /// This is created lazily by the MediaLibrary property. It stays null after a failed
        /// construction, so each later access tries to create it again.
        /// </summary>
        private MLMediaLibrary _mediaLibrary;
        /// <summary>
        /// The observer registrations are kept so that ClearSubscriptions can dispose them before a
        /// new enumeration starts and once the media objects arrive.
        /// </summary>
        private IDisposable _mediaSourcesSubscription;
        private IDisposable _rootMediaGroupSubscription;
        private IDisposable _mediaObjectsSubscription;

        /// <summary>
        /// This is the pending result of the current enumeration; once its task completes, a new
        /// request may replace it.
        /// </summary>
        private TaskCompletionSource<IEnumerable<LocalFileSystemObject>> _tcs;
        private string _currentDirectoryPath;

        /// <summary>
        /// The lock makes checking and replacing _tcs together with _currentDirectoryPath a single
        /// step.
        /// </summary>
        private readonly object _libraryLock;

        public PhotoLibraryEnumerator(IPhotoLibraryService photoLibraryService, IFileSystem fileSystem, ILogger logger)
        {
            _libraryLock = new object();
            _photoLibraryService = photoLibraryService ?? throw new ArgumentNullException(nameof(photoLibraryService));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        private MLMediaLibrary MediaLibrary
        {
            get
            {
                if (_mediaLibrary == null)
                {
                    try
                    {
                        // The options dictionary pairs each value with the key at the same index:
                        // media types image and movie go to the source-types key, and the Photos
                        // identifier goes to the include-sources key.
                        _mediaLibrary = new MLMediaLibrary(NSDictionary<NSString, NSObject>.FromObjectsAndKeys(
                            new NSObject[] { NSNumber.FromUInt64((ulong)(MLMediaType.Image | MLMediaType.Movie)), NSArray.FromObjects(MLMediaSource.MediaSourcePhotosIdentifier) },
                            new NSString[] { MLMediaLibrary.MediaLoadSourceTypesKey, MLMediaLibrary.MediaLoadIncludeSourcesKey }));
                    }
#pragma warning disable CA1416 // Validate platform compatibility
                    catch (Exception ex)
                    {
                        _logger.Warning(ex, "Error initializing MLMediaLibrary object, using fallback enumeration for photo library.");
                    }
#pragma warning restore CA1416 // Validate platform compatibility
                }
                // A null result tells LoadPhotoLibrary to switch to fallback enumeration.
                return _mediaLibrary;
            }
        }

        public bool CanHandlePath(string rootPath)
            => _photoLibraryService.IsPhotoLibraryPath(rootPath);

        public Task<IEnumerable<LocalFileSystemObject>> GetTopLevelItems(string directoryPath)
        {
            if (!_photoLibraryService.TryGetPhotoLibrary(directoryPath, out var _))
            {
                _logger.Warning("Error while enumerating photo library - Did not find a photo library at " + directoryPath);
                return Task.FromResult(Enumerable.Empty<LocalFileSystemObject>());
            }

            TaskCompletionSource<IEnumerable<LocalFileSystemObject>> tcs;
            lock (_libraryLock)
            {
                // A repeated call for the same path while a task is pending shares that task. A
                // different path throws instead of overwriting state that pending observers still
                // read.
                if (_tcs != null && _tcs.Task.IsCompleted == false)
                {
                    if (directoryPath == _currentDirectoryPath)
                    {
                        return _tcs.Task;
                    }
                    throw new PhotoLibraryEnumerationInProgressException(directoryPath, _currentDirectoryPath);
                }

                tcs = new TaskCompletionSource<IEnumerable<LocalFileSystemObject>>();
                _tcs = tcs;
                _currentDirectoryPath = directoryPath;
            }

            // This runs outside the lock and may complete the task before returning when the
            // framework's values are already loaded; otherwise an observer callback completes it
            // later.
            LoadPhotoLibrary();
            return tcs.Task;
        }

        private void SetUpForFallBackEnumeration()
        {
            // The list starts with the library folder itself, and each contents folder found is
            // appended after it.
            IEnumerable<LocalFileSystemObject> fsos = GetFSOForCurrentLibrary();
            try
            {
                if (_photoLibraryService.TryGetContentsFolder(_currentDirectoryPath, out var directories))
                {
                    foreach (var directory in directories)
                    {
                        var libraryFSO = new PhotoLibraryFileSystemObject(_fileSystem.GetPath(directory), _currentDirectoryPath);
                        _logger.Information("Using fallback enumeration for: " + libraryFSO.Path);

                        fsos = fsos.Concat(LinqExtensions.FromSingle(libraryFSO));
                    }
                }

                _tcs.SetResult(fsos);
            }
            catch (AmazonNSErrorException ex)
            {
                // A missing read permission is reported as PhotoLibraryNeedsPermissionException;
                // any other NSError is passed on unchanged.
                if (ex.Code == (long)NSCocoaError.FileReadNoPermission)
                {
                    _tcs.SafeSetException(new PhotoLibraryNeedsPermissionException(_currentDirectoryPath));
                }
                else
                {
                    _tcs.SafeSetException(ex);
                }
            }
        }

        private void LoadPhotoLibrary()
        {
            // Observers left over from an earlier enumeration are removed before new ones are
            // registered.
            ClearSubscriptions();

            if (MediaLibrary == null)
            {
                SetUpForFallBackEnumeration();
                return;
            }

            var mediaSources = MediaLibrary.MediaSources;
            if (mediaSources != null)
            {
                HandleMediaSource(mediaSources);
            }
            else
            {
                // The callback reads MediaSources again instead of using the change payload.
                _mediaSourcesSubscription = MediaLibrary.AddObserver("mediaSources", 0, c =>
                {
                    HandleMediaSource(MediaLibrary.MediaSources);
                });
            }
        }

        private void HandleMediaSource(NSDictionary<NSString, MLMediaSource> mediaSources)
        {
            // The Photos source is used only when its libraryURL attribute matches the requested
            // path exactly; a missing source, a missing attribute or any other library path all
            // lead to fallback enumeration.
            if (mediaSources.TryGetValue(MLMediaSource.MediaSourcePhotosIdentifier, out var photosSource) &&
                photosSource.Attributes.TryGetValue(new NSString("libraryURL"), out var value) &&
                ((NSUrl)value).Path.Equals(_currentDirectoryPath))
            {
                var group = photosSource.RootMediaGroup;
                if (group != null)
                {
                    HandleGroup(group);
                }
                else
                {
                    // The root group is read again from the source when the observer fires.
                    _rootMediaGroupSubscription = photosSource.AddObserver("rootMediaGroup", 0, g => HandleGroup(photosSource.RootMediaGroup));
                }
            }
            else
            {
                ClearSubscriptions();
                SetUpForFallBackEnumeration();
            }
        }

        private void HandleGroup(MLMediaGroup group)
        {
            var mediaObjects = group.MediaObjects;
            if (mediaObjects != null)
            {
                HandleMediaObject(mediaObjects);
            }
            else
            {
                _mediaObjectsSubscription = group.AddObserver("mediaObjects", 0, c => HandleMediaObject(group.MediaObjects));
            }
        }

        private void HandleMediaObject(MLMediaObject[] mediaObjects)
        {
            // Observers are disposed here because the chain has now reached its final data.
            ClearSubscriptions();

            // Objects whose original paths match collapse into one entry, and the first one added
            // is kept.
            var dedupedMlMediaObjects = new HashSet<MLMediaObject>(mediaObjects, new MLMediaObjectOriginalPathComparer());
            // This query is lazy, so the file objects are built and filtered when the consumer
            // enumerates the result, not here. Only paths that the service recognizes as library
            // content are kept.
            var fsos = dedupedMlMediaObjects
                .Select(mo => GetLocalFileSystemObject(mo))
                .Where(pFSO => _photoLibraryService.IsPhotoLibraryContent(pFSO.Path, out _));

            // The library folder entry comes after the media files, which is the reverse of the
            // order used by fallback enumeration.
            _tcs.SafeSetResult(fsos.Concat(GetFSOForCurrentLibrary()));
        }

        private LocalFileSystemObject GetLocalFileSystemObject(MLMediaObject mLMediaObject)
        {
            var fso = new PhotoLibraryFileSystemObject
            {
                TargetType = TargetType.File,
                Path = mLMediaObject.OriginalPathUrl().Path,
                EditedFilePath = mLMediaObject.EditedPathUrl()?.Path,
            };

            // The creation date comes from the original file, while the modification date, hidden
            // flag and size come from Url, which points to the edited file when one exists. Each
            // date is treated as having a zero UTC offset.
            if (mLMediaObject.OriginalPathUrl().TryGetResource(NSUrl.CreationDateKey, out var createdValue) && createdValue is NSDate createDate)
            {
                fso.CreatedDate = new DateTimeOffset((DateTime)createDate, TimeSpan.Zero);
            }

            if (mLMediaObject.Url.TryGetResource(NSUrl.ContentModificationDateKey, out var modifiedValue) && modifiedValue is NSDate modifiedDate)
            {
                fso.ModifiedDate = new DateTimeOffset((DateTime)modifiedDate, TimeSpan.Zero);
            }

            if (mLMediaObject.Url.TryGetResource(NSUrl.IsHiddenKey, out var hiddenValue))
            {
                NSNumber hidden = NSNumber.FromBoolean(true);
                // IsHidden is set only when the resource value is an NSNumber, and it is true only
                // when that value equals boolean true.
                if (hiddenValue is NSNumber hiddenNumber)
                {
                    fso.IsHidden = hiddenNumber == hidden;
                }
            }

            if (mLMediaObject.Url.TryGetResource(NSUrl.FileSizeKey, out var sizeValue) && sizeValue is NSNumber sizeNumber)
            {
                fso.Size = (sizeNumber).Int64Value;
            }

            // Every media file is tagged with the library path being enumerated.
            fso.PhotoLibraryPath = _currentDirectoryPath;
            return fso;
        }

        private IEnumerable<LocalFileSystemObject> GetFSOForCurrentLibrary()
        {
            // A null path result becomes an empty sequence, so callers can always concatenate the
            // result.
            var fso = _fileSystem.GetPath(_currentDirectoryPath);
            if (fso == null)
            {
                _logger.Warning("Received a null LocalFileSystemObject for: " + _currentDirectoryPath + ".");
                return Enumerable.Empty<LocalFileSystemObject>();
            }

            return LinqExtensions.FromSingle(fso);
        }

        private void ClearSubscriptions()
        {
            _mediaObjectsSubscription?.Dispose();
            _mediaObjectsSubscription = null;

            _rootMediaGroupSubscription?.Dispose();
            _rootMediaGroupSubscription = null;

            _mediaSourcesSubscription?.Dispose();
            _mediaSourcesSubscription = null;
        }

        /// <summary>
        /// Disposing removes any pending observers, but the pending task is left as it is.
        /// </summary>
        public void Dispose()
            => ClearSubscriptions();
    }
}
