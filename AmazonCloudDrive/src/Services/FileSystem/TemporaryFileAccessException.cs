/*
 * An IOException that also carries the path of the file involved. The second constructor keeps the
 * underlying exception as the inner exception.
 */
using System;
using System.IO;


namespace Amazon.CloudDrive.Services.FileSystem;


public class TemporaryFileAccessException : IOException
{
	public string FilePath { get; }

	public TemporaryFileAccessException(string message, string filePath)
		: base(message)
	{
		FilePath = filePath;
	}

	public TemporaryFileAccessException(string message, string filePath, Exception innerException)
		: base(message, innerException)
	{
		FilePath = filePath;
	}
}
