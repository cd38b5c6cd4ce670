using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
	/// <summary>
	/// This operation is used to clear metadata because the operations executed below have not
	/// encountered any errors to the point where the file needs to be set back to pending. Metadata
	/// is currently public and mutable, so this could be changed with some design changes.
	/// </summary>
	public class ClearMetadataOperation : Operation
	{
		private readonly IFilesSyncMetadata _metadata;

		public ClearMetadataOperation(
			IFilesSyncDatabase filesSyncDatabase,
			ILogger logger,
			IFilesSyncMetadata metadata
		) : base(filesSyncDatabase, logger)
		{
			_metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
		}

		/// <summary>
		/// Clears metadata for the record's local path before the base class saves the record.
		/// </summary>
		public override bool Persist()
		{
			_metadata.Clear(FileRecord.LocalPath);

			//Clear the node id as a last safeguard against the metadata path being incorrect.
			FileRecord.NodeId = null;

			// NodeId is already cleared, so the saved record no longer links to a cloud node.
			return base.Persist();
		}

		protected override Task<bool> InternalRun(
			ISyncContext context,
			CancellationToken cancellationToken
		)
		{
			// No work is done at run time; all effects happen in Persist and Complete.
			return Task.FromResult(true);
		}

		public override bool Complete(bool isResolved, out OperationStatus operationStatus)
		{
			// Repeats the clearing from Persist so the metadata and node id are also reset on the
			// completion path.
			_metadata.Clear(FileRecord.LocalPath);
			
			//Clear the node id as a last safeguard against the metadata path being incorrect.
			FileRecord.NodeId = null;

			// Always reports unresolved to the base class, whatever isResolved is passed in.
			return base.Complete(false, out operationStatus);
		}
	}
}
