/*
 * Wraps IFileSystem.Delete so that any exception becomes a logged warning and a false result
 * instead of propagating.
 */
using System;
using JetBrains.Annotations;


namespace Amazon.CloudDrive.Services.FileSystem;


public static class FileSystemExtentions
{
	public static bool TryDelete([NotNull]this IFileSystem fileSystem, [NotNull]string path)
	{
		try
		{
			return fileSystem.Delete(path);
		}
		catch ( Exception e )
		{
			App.Logger.Warning(e, messageTemplate: "failed to delete {tempPath}", path);
			return false;
		}
	}
}
