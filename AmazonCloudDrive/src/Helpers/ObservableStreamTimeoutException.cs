/*
 * An exception whose message must not be null and which also carries an
 * ObservableStreamTimeoutReason for callers to inspect.
 */
using System;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
	[PublicAPI]
	public class ObservableStreamTimeoutException : Exception
	{
		public ObservableStreamTimeoutException([NotNull] string message, ObservableStreamTimeoutReason reason) : base(message)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message), "[NullGuard] message is null.");

			Reason = reason;
		}

		public ObservableStreamTimeoutReason Reason { get; }
	}
}
