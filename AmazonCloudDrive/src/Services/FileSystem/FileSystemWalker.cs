/*
 * Walks a directory tree breadth-first and reports the files, unreadable directories and
 * unclassifiable items it finds as WalkedFileSystemObject values. The public WalkAsync runs the
 * walk on a background task and returns at once with a BlockingCollection that is filled as the
 * walk goes and completed when it ends. Walk instead awaits the whole walk and returns a list. The
 * traversal is written out twice, once adding to the collection and once invoking a callback, so a
 * change to one copy needs the same change in the other. A failure in one directory becomes an
 * item in the output, and all failures are logged together at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Serilog;


namespace Amazon.CloudDrive.Services.FileSystem;


public class FileSystemWalker : IFileSystemWalker
{
	private readonly IFileSystem               _fileSystem;
	private readonly IFileSystemEnumeratorResolver _fileSystemEnumeratorResolver;
	private readonly ILogger                   _logger;

	/// <summary>
	/// Null dependencies are rejected here, so a bad setup fails at construction rather than inside
	/// the background task.
	/// </summary>
	public FileSystemWalker(
		IFileSystem               fileSystem,
		IFileSystemEnumeratorResolver fileSystemEnumeratorResolver,
		ILogger                   logger)
	{
		_fileSystem               = fileSystem               ?? throw new ArgumentNullException(nameof(fileSystem));
		_fileSystemEnumeratorResolver = fileSystemEnumeratorResolver ?? throw new ArgumentNullException(nameof(fileSystemEnumeratorResolver));
		_logger                   = logger                   ?? throw new ArgumentNullException(nameof(logger));
	}

	/// <summary>
	/// The caller consumes the collection while the walk runs on the thread pool. The continuation
	/// completes the collection whether the walk finished, faulted or was cancelled, so a loop over
	/// GetConsumingEnumerable ends. A fault is only logged and is not passed to the caller.
	/// </summary>
	public BlockingCollection<WalkedFileSystemObject> WalkAsync(
		string             path,
		string[]?          ignoredPaths      = default,
		int?               capacity          = default,
		CancellationToken cancellationToken = default)
	{
		// This check comes before the collection is created, so an already-cancelled token throws
		// to the caller instead of producing an empty collection.
		cancellationToken.ThrowIfCancellationRequested();
		
		// With a capacity of, say, 100, the 101st waiting item blocks the walker in Add until a
		// consumer takes one. Without a capacity the walker never waits. BlockingCollection
		// rejects a capacity below 1.
		var collection = capacity is int c
			? new BlockingCollection<WalkedFileSystemObject>(c)
			: new BlockingCollection<WalkedFileSystemObject>();
		
		Task.Run(() => WalkAsync(collection, path, ignoredPaths, cancellationToken)).ContinueWith(t =>
		{
			_logger.Information($"{nameof(WalkAsync)} finished walking the path: {path} | Exceptions: {t.Exception} | Status: {t.Status}");
			collection.CompleteAdding();
		});

		return collection;
	}

	public async Task<IEnumerable<WalkedFileSystemObject>> Walk(
		string             path,
		string[]?          ignoredPaths      = default,
		CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();
		List<WalkedFileSystemObject> listedOperations = new();
		
		// The list's Add is the callback, so items keep discovery order, and the list is returned
		// only after the whole tree has been walked.
		await Walk(listedOperations.Add, path, ignoredPaths, cancellationToken).ConfigureAwait(false);

		return listedOperations;
	}

	/// <summary>
	/// The token is passed to each Add, so an Add that is blocked on a full bounded collection also
	/// stops on cancellation.
	/// </summary>
	private async Task WalkAsync(
		BlockingCollection<WalkedFileSystemObject> collection,
		string path,
		string[]?                                  ignoredPaths      = default,
		CancellationToken                         cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();
		

		// Normalizing gives the root and the ignored paths one form, so "/data/" and "/data"
		// match. The folder self-check below relies on currentPath being in this form.
		path = PathEx.NormalizePathWithoutTrailingSlash(path);
		HashSet<string>? ignoredPathsSet = ignoredPaths?.Select(PathEx.NormalizePathWithoutTrailingSlash).ToHashSet();
		List<Exception>      aggregatedExceptions = new();
		Queue<string>        queue                = new();
		queue.Enqueue(path);

		// The queue is first-in first-out, so each level of the tree is fully listed before any
		// deeper level starts.
		while ( queue.Any() )
		{
			// This check sits outside the try, so a cancelled token ends the walk instead of being
			// recorded as a failure.
			cancellationToken.ThrowIfCancellationRequested();

			string currentPath = queue.Dequeue();

			try
			{
				// An exception from resolving or listing goes to the catch blocks below. This
				// directory and everything beneath it are skipped, but the remaining queue is
				// still walked.
				IEnumerable<LocalFileSystemObject> directoryObjects = await _fileSystemEnumeratorResolver.GetEnumerator(currentPath).GetTopLevelItems(currentPath).ConfigureAwait(false);
				
				foreach ( LocalFileSystemObject localFsoMetadata in directoryObjects )
				{
					// An ignored item is dropped before dispatch, so an ignored folder is never
					// enqueued and its whole subtree is skipped. A null set means nothing is
					// ignored.
					if ( ignoredPathsSet?.Contains(localFsoMetadata.Path) ?? false )
					{
						_logger.Verbose($"Requested Walker to ignore {localFsoMetadata.Path}");
						continue;
					}

					// Functionality: case statements instead of delegate objects for dispatch in WalkAsync, for context-free navigation.
					// Reduced complexity chosen for the sacrifice of extensibility.
					switch (localFsoMetadata.TargetType)
					{
						case TargetType.File:
						{
							collection.Add(
								new WalkedFileSystemObject(
									fso: localFsoMetadata,
									fsoPath: null,
									exception: null),
								cancellationToken);
							break;
						}
						// A child folder is queued for its own listing instead of being reported.
						// The ordinal, case-sensitive test keeps a listing that includes the
						// current folder from enqueuing that folder again and looping forever.
						case TargetType.Folder when !localFsoMetadata.Path.Equals(currentPath, StringComparison.Ordinal):
						{
							queue.Enqueue(PathEx.NormalizePathWithoutTrailingSlash(localFsoMetadata.Path));
							break;
						}
						// This case is reached only when the listed folder is the current
						// directory itself, so a folder appears in the output only if the
						// enumerator includes it in its own listing.
						case TargetType.Folder:
						{
							collection.Add(
								new WalkedFileSystemObject(
									fso: localFsoMetadata,
									fsoPath: null,
									exception: null),
								cancellationToken);
							break;
						}
						// The item is still reported, with its path and an exception, so the
						// consumer sees that it could not be classified.
						case TargetType.Unknown:
						{
							collection.Add(
								new WalkedFileSystemObject(
									fso: localFsoMetadata,
									fsoPath: localFsoMetadata.Path,
									exception: new FileOrFolderNotFoundAndTypeUnknownException(localFsoMetadata.Path)),
								cancellationToken);
							break;
						}
					}
				}
			}
			// Swallow these recoverable/expected errors. The file system is an active, time-sensitive list.
			catch ( Exception e) when (e is SecurityException || e is UnauthorizedAccessException || e is IOException )
			{
				// The error is wrapped with the directory path and recorded twice: once for the
				// final log, and once as an item with no fso, which tells the consumer which
				// directory could not be read.
				var   accessException = new FileOrFolderAccessException(currentPath, e.Message, e);
				aggregatedExceptions.Add(accessException);

				collection.Add(
					new WalkedFileSystemObject(
						fso: null,
						fsoPath: currentPath,
						exception: accessException),
					cancellationToken);
			}
			// Handle unexpected errors in a consistent manner even in the event that the very exceptions we're handling may occur.
			catch ( Exception e )
			{
				// Any other exception is recorded unwrapped. An OperationCanceledException from a
				// cancelled Add also lands here, and the Add below then throws again, which ends
				// the walk.
				aggregatedExceptions.Add(e);

				collection.Add(
					new WalkedFileSystemObject(
						fso: null,
						fsoPath: currentPath,
						exception: e),
					cancellationToken);
			}
		}

		// All failures are logged once, as a single AggregateException, after the queue is empty.
		if ( aggregatedExceptions.Any() )
			_logger.Error(new AggregateException(aggregatedExceptions), messageTemplate: $"Not all files and folders were successfully discovered under {path}");
	}

	/// <summary>
	/// This is the same traversal as the collection-based WalkAsync, but each item goes to the
	/// callback synchronously on the walking thread. The token is checked once per directory, not
	/// per item.
	/// </summary>
	private async Task Walk(
		Action<WalkedFileSystemObject> fsoDiscoveredAction,
		string                         path,
		string[]?                      ignoredPaths      = default,
		CancellationToken             cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		path = PathEx.NormalizePathWithoutTrailingSlash(path);
		HashSet<string>? ignoredPathsSet      = ignoredPaths?.Select(PathEx.NormalizePathWithoutTrailingSlash).ToHashSet();
		List<Exception>      aggregatedExceptions = new();
		Queue<string>        queue                = new();
		queue.Enqueue(path);

		while ( queue.Any() )
		{
			cancellationToken.ThrowIfCancellationRequested();

			string currentPath = queue.Dequeue();

			try
			{
				IEnumerable<LocalFileSystemObject> directoryObjects = await _fileSystemEnumeratorResolver.GetEnumerator(currentPath).GetTopLevelItems(currentPath).ConfigureAwait(false);
					
				foreach ( LocalFileSystemObject localFsoMetadata in directoryObjects )
				{
					if ( ignoredPathsSet?.Contains(localFsoMetadata.Path) ?? false )
					{
						_logger.Verbose($"Requested Walker to ignore {localFsoMetadata.Path}");
						continue;
					}

					// Functionality: case statements instead of delegate objects for dispatch in WalkAsync, for context-free navigation.
					// Reduced complexity chosen for the sacrifice of extensibility.
					switch (localFsoMetadata.TargetType)
					{
						case TargetType.File:
						{
							fsoDiscoveredAction(
								new WalkedFileSystemObject(
									fso: localFsoMetadata,
									fsoPath: null,
									exception: null));
							break;
						}
						case TargetType.Folder when !localFsoMetadata.Path.Equals(currentPath, StringComparison.Ordinal):
						{
							queue.Enqueue(PathEx.NormalizePathWithoutTrailingSlash(localFsoMetadata.Path));
							break;
						}
						case TargetType.Folder:
						{
							fsoDiscoveredAction(
								new WalkedFileSystemObject(
									fso: localFsoMetadata,
									fsoPath: null,
									exception: null));
							break;
						}
						case TargetType.Unknown:
						{
							fsoDiscoveredAction(
								new WalkedFileSystemObject(
									fso: localFsoMetadata,
									fsoPath: localFsoMetadata.Path,
									exception: new FileOrFolderNotFoundAndTypeUnknownException(localFsoMetadata.Path)));
							break;
						}
					}
				}
			}
			// Swallow these recoverable/expected errors. The file system is an active, time-sensitive list.
			catch ( Exception e) when (e is SecurityException || e is UnauthorizedAccessException || e is IOException )
			{
				// As in the collection version, the failure goes to the callback as an item and is
				// also kept for the final log.
				var   accessException = new FileOrFolderAccessException(currentPath, e.Message, e);
				aggregatedExceptions.Add(accessException);

				fsoDiscoveredAction(new WalkedFileSystemObject(
					fso: null,
					fsoPath: currentPath,
					exception: accessException));
			}
			// Handle unexpected errors in a consistent manner even in the event that the very exceptions we're handling may occur.
			catch ( Exception e)
			{
				aggregatedExceptions.Add(e);

				fsoDiscoveredAction(new WalkedFileSystemObject(
					fso: null,
					fsoPath: currentPath,
					exception: e));
			}
		}

		// The failures are logged once at the end, only if any occurred.
		if ( aggregatedExceptions.Any() )
			_logger.Error(new AggregateException(aggregatedExceptions), messageTemplate: $"Not all files and folders were successfully discovered under {path}");
	}
}
