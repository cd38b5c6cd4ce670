/*
 * Implements IFolderManager on macOS by mapping five standard folder types (Desktop, Videos,
 * Documents, Music, Pictures) to the first user-domain path that NSSearchPath reports. That lookup
 * runs once, in the constructor. Every other method reads the resulting table: display names come
 * from NSFileManager, icons from NSWorkspace, availability from a disk existence check, and the
 * reverse lookup matches path strings exactly. Types not in the table resolve to "", and paths not
 * in the table resolve to FolderType.Other. File counting returns an already-completed zero
 * without scanning anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.UI.Helpers;
using AppKit;
using DynamicData.Kernel;
using Foundation;
using NullGuard;
 

namespace Amazon.CloudDrive.Helpers;

    public class MacFolderManager : IFolderManager
    {
        /// <summary>
        /// Filled once in the constructor and never changed afterwards, so the paths reflect the
        /// system state at construction.
        /// </summary>
        private Dictionary<FolderType, string> _defaultFolderTypesToPathDictionary;     

        public MacFolderManager()
        {
            // standardDocArray holds the Desktop path and standardDowArray the Documents path; the
            // table below pairs them that way. Each lookup must return at least one entry, because
            // index [0] is read directly and ?? "" only covers a null element.
            var standardDocArray = NSSearchPath.GetDirectories(NSSearchPathDirectory.DesktopDirectory, NSSearchPathDomain.User, true);
            var standardVideoArray = NSSearchPath.GetDirectories(NSSearchPathDirectory.MoviesDirectory, NSSearchPathDomain.User, true);
            var standardDowArray = NSSearchPath.GetDirectories(NSSearchPathDirectory.DocumentDirectory, NSSearchPathDomain.User, true);
            var standardMusicArray = NSSearchPath.GetDirectories(NSSearchPathDirectory.MusicDirectory, NSSearchPathDomain.User, true);
            var standardPictureArray = NSSearchPath.GetDirectories(NSSearchPathDirectory.PicturesDirectory, NSSearchPathDomain.User, true);

            _defaultFolderTypesToPathDictionary = new Dictionary<FolderType, string>
            {
                { FolderType.Desktop, standardDocArray[0] ?? "" },
                { FolderType.Videos, standardVideoArray[0] ?? "" },
                { FolderType.Documents, standardDowArray[0] ?? "" },
                { FolderType.Music, standardMusicArray[0] ?? "" },
                { FolderType.Pictures, standardPictureArray[0] ?? "" }
            };
        }

        public string GetFolderPath(FolderType folderType)
        {
            if (_defaultFolderTypesToPathDictionary.TryGetValue(folderType, out var path))
            {
                return path ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(String)} {nameof(MacFolderManager)}::{nameof(GetFolderPath)}({nameof(FolderType)})' is null.");
            }
            // Types absent from the table, such as Other, get an empty string instead of an
            // exception.
            return "" ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(String)} {nameof(MacFolderManager)}::{nameof(GetFolderPath)}({nameof(FolderType)})' is null.");
        }

        public string GetFolderName(FolderType folderType)
        {
            var actualFolderPath = GetFolderPath(folderType);    
            // Returns the name the file manager presents for the path rather than the raw last
            // path segment.
            return NSFileManager.DefaultManager.DisplayName(actualFolderPath) ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(String)} {nameof(MacFolderManager)}::{nameof(GetFolderName)}({nameof(FolderType)})' is null.");
        }

        public FolderType GetFolderType(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            // Uses an exact, case-sensitive string comparison, so "/Users/a/Desktop/" with a
            // trailing slash does not match "/Users/a/Desktop" and yields Other.
            var result = _defaultFolderTypesToPathDictionary.FirstOrOptional(x => x.Value == path);
            if (!result.HasValue)
            {
                return FolderType.Other;
            }
            return result.Value.Key;
        }

        public bool IsFolderAvailable(FolderType folderType)
        {
            var folderPath = GetFolderPath(folderType);
            // An unmapped type gives "", which returns false without touching the disk.
            if (!String.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
            {
                return true;
            }
            return false;
        }
      
        public object GetIcon(FolderType folderType)
        {
            var icon = NSWorkspace.SharedWorkspace.IconForFile(GetFolderPath(folderType));

            return icon ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(Object)} {nameof(MacFolderManager)}::{nameof(GetIcon)}({nameof(FolderType)})' is null.");
        }

        public Task<long> CalculateFileCount(FolderType folderType, CancellationToken cancellationToken)
        {
            // Ignores both the folder type and the cancellation token.
            return Task.FromResult(0L) ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(Task<long>)} {nameof(MacFolderManager)}::{nameof(CalculateFileCount)}({nameof(FolderType)},{nameof(CancellationToken)})' is null.");
        }
    }
