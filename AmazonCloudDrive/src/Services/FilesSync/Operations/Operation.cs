/*
 * Defines the shared lifecycle of one sync operation on one file record. Run takes a sync context
 * and then gets a slot, checks CanRun, registers the operation as running and calls the subclass's
 * InternalRun. The result is written back through the files-sync database. Success saves the
 * record as Ok or Conflict through Complete. Failure or cancellation stores a transfer error and a
 * retry reason through Suspend. A unique-constraint error deletes the clashing records. Other
 * operations that touch the same record, node or path are found by IsConflictingOperation and
 * queued in Conflicts until State becomes Finished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using SQLite;
using Serilog;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using Node = Amazon.CloudDrive.Services.CloudDrive.Model.Node;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
	public abstract class Operation : IDisposable, IEquatable<Operation>
	{
		protected IFilesSyncDatabase FilesSyncDatabase { get; }
		
        /// <summary>
        /// Filled by AddConflict only until State becomes Finished; subclasses can process it in
        /// RescanConflicts, which Run calls as its last step.
        /// </summary>
        public ConcurrentQueue<Operation> Conflicts { get; } = new ConcurrentQueue<Operation>();
        
        /// <summary>
        /// Set only by Run: Running just before InternalRun starts, Finished once the outcome has
        /// been recorded.
        /// </summary>
        public OperationState State {get; private set;}
        
        protected ILogger Log { get; }
		
		public Node CloudNode { get; set; }

		public Node LastSyncNode { get; set; }
		
		[NotNull]
		public virtual FilesSyncRecord FileRecord { get; set; }
		
		/// <summary>
		/// These read straight through FileRecord, so they need FileRecord to be set.
		/// </summary>
		public virtual SyncTransferType TransferType => FileRecord.TransferType;
		
		public virtual SyncStatus Status => FileRecord.Status;
		
		/// <summary>
		/// The runtime subclass name, used as the metric dimension and in ToString.
		/// </summary>
		public string Name => GetType().Name;
		
		public virtual bool CanCancel => false;
		
		public virtual FileHashType FileHashType => FileHashType.Unknown;
		
		public virtual string FileHash { get; }

		protected Operation(IFilesSyncDatabase filesSyncDatabase, ILogger logger)
		{
            FilesSyncDatabase = filesSyncDatabase;
            Log = logger;
        }
        
        public virtual void Dispose()
        {
	        
        }

        /// <summary>
        /// The default token is never canceled. InternalRun receives this token, not the context
        /// token, so a subclass must override it for Cancel to reach its work.
        /// </summary>
        protected virtual CancellationToken GetInternalCancellationToken()
        {
	        return CancellationToken.None;
        }
        
        public virtual Task<bool> CanRun(ISyncContext context, CancellationToken contextCancellationToken)
        {
	        if (context == null) throw new ArgumentNullException("context", "[NullGuard] context is null.");
			
	        return Task.FromResult(true);
        }
        
        /// <summary>
        /// The default always grants an empty slot. An override that returns false makes Run return
        /// CouldNotGetSlot, and any slot it grants is disposed when Run leaves.
        /// </summary>
        public virtual bool TryGetSlot(ISyncContext context, [CanBeNull] out IDisposable slot)
        {
	        if (context == null) throw new ArgumentNullException("context", "[NullGuard] context is null.");
			slot = Disposable.Empty;
			return true;
        }

		public async Task<OperationStatus> Run(ISyncContext context, CancellationToken contextCancellationToken)
		{
			if (context == null) throw new ArgumentNullException("context", "[NullGuard] context is null.");
			
			if(contextCancellationToken.IsCancellationRequested)
				return OperationStatus.ContextCanceled;

			if (!TryGetSlot(context, out var slot))
			{
				return OperationStatus.CouldNotGetSlot;
			}
			
			using (slot)
			{
				try
				{
					if(!await CanRun(context, contextCancellationToken).ConfigureAwait(false))
						return OperationStatus.CouldNotRun;
				}
				catch (Exception canRunException)
				{
					// The result is Suspended even if Suspend's status update returns false.
					Suspend(canRunException);
					return OperationStatus.Suspended;
				}
                
				if (!context.TrySetRunning(this, out var runningToken))
                    return OperationStatus.CouldNotSetRunning;

				using (runningToken)
				using (contextCancellationToken.Register(Cancel))
				{
					App.AddHealthMetricWithDimensions(HealthMetrics.SyncOperation.Count, 1,
						new Dictionary<Enum, object> {{Pivots.SyncOperation.Type, GetType().Name}});
					
					var success = false;
					Exception exception = null;
					try
					{
						var internalCt = GetInternalCancellationToken();
						// If the internal token is already canceled, the exception is caught below
						// and the record is suspended without InternalRun being called.
						internalCt.ThrowIfCancellationRequested();
						State = OperationState.Running;
						success = await InternalRun(context, internalCt).ConfigureAwait(false);
					}
					catch(Exception e)
					{
						success = false;
						exception = e;
					}

					// Stays FailedForUnknownReason when Suspend returns false or when finalization
					// throws.
					OperationStatus operationStatus = OperationStatus.FailedForUnknownReason;

					try
					{
						if (success)
						{
							FileRecord.LastSynced = DateTimeOffset.Now;
							// The context decides the outcome: true leads Complete to mark the
							// record Ok, false leads it to mark Conflict.
							var resolved = await context.IsResolved(this, contextCancellationToken).ConfigureAwait(false);
							
							Complete(resolved, out operationStatus);
						}
						else
						{
							if(Suspend(exception))
								operationStatus = OperationStatus.Suspended;
						}
					}
					catch (OperationCanceledException oce)
					{
						if(Suspend(oce))
							operationStatus = OperationStatus.Suspended;
					}
					catch (UniqueConstraintViolationException e)
					{
						// Even a successful cleanup leaves the status failed; the crash metric is
						// sent only when the cleanup returns false.
						operationStatus = OperationStatus.FailedForUnknownReason;

						if (!HandleUniqueConstraintViolation(e))
						{
							App.AddHealthMetricWithDimensions(HealthMetrics.CrashOperation.Run, 1, new Dictionary<Enum, object>
                            {
                                {Pivots.Info.Name, Name}
                            });    
						}
					}
					catch (Exception e)
					{
						operationStatus = OperationStatus.FailedForUnknownReason;
						
                        Log.Fatal(e, "failed to finalize {op} resolving with {status}", this, operationStatus);
                        
						App.AddHealthMetricWithDimensions(HealthMetrics.CrashOperation.Run, 1, new Dictionary<Enum, object>
						{
							{Pivots.Info.Name, Name}
						});    
					}

					// Reached on every finalization path. From here on IsConflictingOperation
					// returns false and AddConflict rejects new entries.
					State = OperationState.Finished;
					RescanConflicts();
					return operationStatus;
				}
			}
		}
		
		public virtual bool Persist()
		{
			// Queues the record as Waiting and saves it without a cloud node. Unless a subclass
			// overrides TransferType, the TransferType assignment writes back the value the record
			// already holds.
			FileRecord.Status = SyncStatus.Waiting;
			FileRecord.StatusChanged = DateTimeOffset.Now;
			FileRecord.TransferType = TransferType;
			return FilesSyncDatabase.SaveFile(FileRecord, null);
		}

		public virtual void Cancel()
		{
		}

		public virtual bool IgnoreConflictingOperationCheck { get; } = false;
		public virtual bool IsConflictingOperation([CanBeNull] Operation op)
		{
			// A finished operation never conflicts, so it cannot block operations queued after it.
			if (State == OperationState.Finished)
			{
				return false;
			}
			if (op == null)
			{
				return false;
			}
			if (ReferenceEquals(this, op))
			{
				return false;
			}
			if (op.IgnoreConflictingOperationCheck)
			{
				return false;
			}
			
			if (FileRecord != null && op.FileRecord != null)
			{
				// Ids must be positive to match, so two records that both have Id 0 are never tied
				// by Id.
				if (FileRecord.Id > 0 && Equals(FileRecord.Id, op.FileRecord.Id))
				{
					return true;
				}

				if (FileRecord.Uuid != null && Equals(FileRecord.Uuid, op.FileRecord.Uuid))
					return true;
				if (FileRecord.NodeId != null && Equals(FileRecord.NodeId, op.FileRecord.NodeId))
					return true;
				if (FileRecord.LocalPath != null && Equals(FileRecord.LocalPath, op.FileRecord.LocalPath))
					return true;
				
				// The path checks run both ways, so a parent path and its child conflict whichever
				// operation holds the parent.
				if (FileRecord.LocalPath != null && PathEx.IsPathChildOf(FileRecord.LocalPath, op.FileRecord.LocalPath))
					return true;
				if (FileRecord.LocalPath != null && PathEx.IsPathChildOf(op.FileRecord.LocalPath, FileRecord.LocalPath))
					return true;
			}
			
			if (CloudNode != null || op.CloudNode != null)
			{
				// If only one side has a node, a match needs that node's NodeId to be null. For
				// example, NodeId "x" against a missing node compares "x" with null and gives no
				// conflict.
				if (Equals(CloudNode?.NodeId, op.CloudNode?.NodeId))
				{
					return true;
				}
			}

			return false;
        }

		public bool AddConflict(Operation operation)
		{
			if (operation == null)
			{
				throw new ArgumentNullException("operation", "[NullGuard] operation is null.");
			}

			// Returns false instead of queuing, so callers must handle a rejected conflict
			// themselves.
			if (State == OperationState.Finished)
			{
				return false;
			}
			
			Conflicts.Enqueue(operation);
			
			return true;
		}
		
		public virtual bool HandleUniqueConstraintViolation(UniqueConstraintViolationException e)
		{
			if (e == null) throw new ArgumentNullException("e", "[NullGuard] e is null.");

			App.AddHealthMetric(HealthMetrics.UniqueConstraintViolation.AttemptedFix, 1, e.Message);
			
			var success = true;
			
			// Queried with this record as the reference before this record is deleted below.
			var records = FilesSyncDatabase.GetConflictingRecords(FileRecord, e.Column);

			if (FileRecord?.Id != 0)
			{
				App.AddHealthMetric(HealthMetrics.UniqueConstraintViolation.RemovedSelf, 1);
				success = FilesSyncDatabase.DeleteFile(FileRecord, deleteChildren: true, forceDelete: true);
			}
			
			if (records != null && records.Count > 0)
			{
				App.AddHealthMetric(HealthMetrics.UniqueConstraintViolation.ConflictingRecords, records.Count);
				foreach (var record in records.Where(x => x.Id != 0))
				{
					// Because of the short-circuit, once any delete fails no later records are
					// deleted, and the rescan is skipped. Records with Id 0 are never deleted.
					success = success && FilesSyncDatabase.DeleteFile(record, deleteChildren: true, forceDelete: true);
				}
			}

			if (success)
			{
				RescanOnUniqueConstraintViolation();
			}

			return success;
		}
		
		public virtual void RescanOnUniqueConstraintViolation()
		{
			// Default no implementation
		}

		public virtual void RescanConflicts()
		{
			// Default no implementation
		}
		
		public virtual bool ShouldCancelBecauseOfOperation(Operation op)
		{
			if (op == null)
				throw new ArgumentNullException("op", "[NullGuard] op is null.");

			return false;
        }

		protected virtual bool Suspend(Exception exc)
        {
	        // A null exception maps to TransferError.None and RetryReason.None.
	        var error = exc?.ToTransferError() ?? TransferError.None;
	        var status = error.ToSyncStatus();
	        var retry = exc?.ToRetryReason() ?? RetryReason.None;

            var msg = exc == null ? "None" : exc.GetType().Name + " " + exc.Message;
	        
			Log.Error("operation {operationName} suspending (exception: {exception})", this, msg);
            Log.Error("operation {operationName} Suspending (status: {status}, error: {errorCode}, retry: {retryReason})", this, status, error, retry);
	        
	        return FilesSyncDatabase.UpdateStatus(FileRecord, status, DateTimeOffset.Now, error, retry);
        }
		
		/// <summary>
		/// Called internally, don't use this
		/// </summary>
		public virtual bool Complete(bool isResolved, out OperationStatus operationStatus)
		{
			FileRecord.LastSynced = DateTimeOffset.Now;
			FileRecord.Status = isResolved ? SyncStatus.Ok : SyncStatus.Conflict;
			FileRecord.StatusChanged = DateTimeOffset.Now;
			
			// Only a resolved result passes CloudNode to SaveFile; a conflicted record is saved
			// without it.
			bool success = FilesSyncDatabase.SaveFile(FileRecord, isResolved ? CloudNode : null);
			operationStatus = success ? OperationStatus.Completed : OperationStatus.FailedForUnknownReason;
            return success;
		}
		
		/// <summary>
		/// Returning true means success. Any exception thrown here counts as failure and is passed
		/// to Suspend by Run.
		/// </summary>
		protected abstract Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken);
        
		public override string ToString()
		{
			return $"{Name}: {CloudNode?.NodeId}; {FileRecord?.LocalPath}";
		}

		public bool Equals(Operation other)
		{
			if (other == null)
				throw new ArgumentNullException("other", "[NullGuard] other is null.");

			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// The concrete type must match, so two different subclasses over the same node and
			// record are unequal.
			if (GetType() != other.GetType())
			{
				return false;
			}

			return Equals(CloudNode, other.CloudNode) && Equals(FileRecord, other.FileRecord);
        }
		
		public override bool Equals(object obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj", "[NullGuard] obj is null.");

			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			return obj is Operation && Equals((Operation) obj);
        }

		public override int GetHashCode()
		{
			unchecked
			{
				return ((CloudNode != null ? CloudNode.GetHashCode() : 0) * 397) ^
						(FileRecord?.GetHashCode()) ?? 0;
            }
		}

		public static bool operator ==([CanBeNull] Operation left, [CanBeNull] Operation right)
		{
			// object.Equals checks for identical references and for null operands before calling
			// the override. So null == null is true, and a null operand never reaches the null
			// guards in Equals.
			return object.Equals(left, right);
		}

		public static bool operator !=([CanBeNull] Operation left, [CanBeNull] Operation right)
		{
			return !object.Equals(left, right);
		}
	}
}
