/*
 * Chooses the sync operation for one file record by running ordered rule chains. GetOperation
 * finds the first matching local rule and the first matching cloud rule. It then lets the conflict
 * rules pick a winner when both sides have something to say, and the winning rule builds the
 * operation. If that yields nothing, it falls back to the local rule, then the cloud rule, and
 * finally a do-nothing rule; for database-sourced events it replaces the operation when the
 * transfer type would change. Order matters throughout, because every scan stops at its first hit,
 * and IsResolved tells callers which operations leave nothing further to do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncRules;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncResolver
{
	public class Resolver : IResolver
	{
		/// <summary>
		/// Local-side rule types in priority order: short-circuit and error-marking rules come
		/// first so they win before any transfer rule such as UploadFileRule or
		/// CreateCloudFolderRule can match.
		/// </summary>
		public static readonly Type[] LocalRuleTypes = new[]
		{
			typeof(SyncRules.ShortCircuitRules.ResetRecordRule), //Must be at or near top
			typeof(SyncRules.LocalRules.DeleteErroredRecordRule),
			typeof(SyncRules.LocalRules.ReupdateRule), // Must be after any rules that mutate FileSystemChange
			typeof(SyncRules.LocalRules.IgnoreUnavailableReupdateRule),
			typeof(SyncRules.CloudRules.SetErroredWhenPathConflictsWithProtectedFolderRule),
			typeof(SyncRules.LocalRules.SetErroredWhenPathContainsIllegalCharactersRule),
			typeof(SyncRules.CloudRules.SetErroredWhenNodeCollidesWithLocalPathRule),
			typeof(SyncRules.LocalRules.SetErroredWhenHasIOErrorRule),
			typeof(SyncRules.LocalRules.PreProcessErroredRecordRule),
			typeof(SyncRules.LocalRules.ColdBootPreProcessingRule),
			typeof(SyncRules.LocalRules.DeleteEventFromFileSystemWatcherRule),
			typeof(SyncRules.LocalRules.RenameEventForMissingFileFromSystemWatcherRule),
			typeof(SyncRules.LocalRules.LocalNoChangeRule),
			typeof(SyncRules.LocalRules.LocalNoChangeForIgnoredPathRule),
			typeof(SyncRules.LocalRules.DelinkedRecordRule),
			typeof(SyncRules.LocalRules.SyncUnselectedFolderRule),
			typeof(SyncRules.LocalRules.UnignoreSelectedRecordRule),
			typeof(SyncRules.LocalRules.IgnoredRecordRule),
			typeof(SyncRules.CloudRules.MoveCloudFolderRule),
			typeof(SyncRules.CloudRules.RenameCloudFolderRule),
			typeof(SyncRules.CloudRules.DeleteLocalUnselectedSyncedFileRule),
			typeof(SyncRules.CloudRules.DeleteLocalUnselectedSyncedFolderRule),
			typeof(SyncRules.LocalRules.DeleteFileRecordUnselectedLocalDeleteRule),
			typeof(SyncRules.CloudRules.IgnoreLocalUnselectedFileRule),
			typeof(SyncRules.CloudRules.IgnoreLocalUnselectedFolderRule),
			typeof(SyncRules.LocalRules.TrashCloudNodeRule),
			typeof(SyncRules.CloudRules.MoveCloudFileRule),
			typeof(SyncRules.CloudRules.RenameCloudFileRule),
			typeof(SyncRules.LocalRules.BlockUploadNonMediaFileRule),
			typeof(SyncRules.LocalRules.UpdateCloudFileRule),
			typeof(SyncRules.LocalRules.UpdateFileSystemInfoRule),
			typeof(SyncRules.LocalRules.UploadFileRule),
			typeof(SyncRules.LocalRules.CreateCloudFolderRule),
		};
		/// <summary>
		/// Cloud-side rule types in priority order; the tree-status unselect rules sit near the
		/// top, and download and local-folder creation come last so they match only when nothing
		/// more specific did.
		/// </summary>
		public static readonly Type[] CloudRuleTypes = new[]
		{
			typeof(SyncRules.ShortCircuitRules.ResetRecordRule), //Must be at or near top
			typeof(SyncRules.CloudRules.UnselectProtectedFoldersRule), // Must be *before* rules that utilize node's status in tree (e.g. full path)
			typeof(SyncRules.CloudRules.UnselectNewCloudFoldersRule), // Must be *before* rules that utilize node's status in tree (e.g. full path)
			typeof(SyncRules.LocalRules.DeleteErroredRecordRule),
			typeof(SyncRules.CloudRules.DoNothingWithOrphanNodeRule),
			typeof(SyncRules.LocalRules.SetErroredWhenPathContainsIllegalCharactersRule),
			typeof(SyncRules.CloudRules.SetErroredWhenNodeCollidesWithLocalPathRule),
			typeof(SyncRules.LocalRules.SetErroredWhenHasIOErrorRule),
			typeof(SyncRules.CloudRules.PendingNodeWithNoLocalFileRule),
			typeof(SyncRules.CloudRules.CloudNoChangeRule),
			typeof(SyncRules.CloudRules.AvailableNodeWithTrashedParentRule),
			typeof(SyncRules.CloudRules.DoNothingWithUnavailableNodeNeverBeforeSeenRule),
			typeof(SyncRules.CloudRules.DeleteFileRecordUnselectedNeverDownloadedRule),
			typeof(SyncRules.CloudRules.UpdateExcludedFolderRecordRule),
			typeof(SyncRules.CloudRules.DoNothingWithUnselectedNodeRule),
			typeof(SyncRules.CloudRules.DelinkRecordWhenNodeIsAutoPurgedRule), //Must come *after* rules that handle user interaction (with ignored, unselected, etc.)
			typeof(SyncRules.CloudRules.DeleteLocalUnselectedSyncedFileCloudRule),
			typeof(SyncRules.CloudRules.DeleteLocalUnselectedSyncedFolderCloudRule),
			typeof(SyncRules.CloudRules.TrashedInCloudUnsyncedFileRule),
			typeof(SyncRules.CloudRules.TrashedInCloudUnsyncedFolderRule),
			typeof(SyncRules.CloudRules.TrashedInCloudFolderWithUnsyncedChildrenRule),
			typeof(SyncRules.CloudRules.DeleteTrashedInCloudRecordRule),
			typeof(SyncRules.CloudRules.DeleteLocalSyncedFileRule),
			typeof(SyncRules.CloudRules.DeleteLocalSyncedFolderRule),
			typeof(SyncRules.CloudRules.UpdateLocalFileRule),
			typeof(SyncRules.CloudRules.MoveLocalFileRule),
			typeof(SyncRules.CloudRules.MoveLocalFolderRule),
			typeof(SyncRules.CloudRules.RenameLocalFileRule),
			typeof(SyncRules.CloudRules.RenameLocalFolderRule),
			typeof(SyncRules.CloudRules.DownloadFileRule),
			typeof(SyncRules.CloudRules.CreateLocalFolderRule),
		};
		/// <summary>
		/// Conflict rule types, grouped by the pair of local and cloud actions they reconcile; the
		/// first one whose CanHandleConflict returns true decides the rule used, so
		/// user-interaction conflicts are checked before trash and delete pairs.
		/// </summary>
		public static readonly Type[] OperationConflictRuleTypes = new[]
		{
			// UserInteraction Conflicts
			typeof(SyncRules.RuleConflictRules.BothRulesNullAndNonEmptyFolderShouldBeWaitingConflictRule),
			typeof(SyncRules.RuleConflictRules.BothRulesNullAndShouldBeSyncedConflictRule),
			typeof(SyncRules.RuleConflictRules.AnyLocalRuleAndUnselectNewCloudFoldersConflictRule),
			
			typeof(SyncRules.RuleConflictRules.RenameLocalAndRenameCloudConflictRule),
			typeof(SyncRules.RuleConflictRules.MoveLocalAndMoveCloudConflictRule),
			
			typeof(SyncRules.OperationConflictRule.UpdateBothOnLocalAndCloudConflictRule),

			typeof(SyncRules.RuleConflictRules.AutoPurgedNodeConflictRule),
			
			typeof(SyncRules.RuleConflictRules.AnyLocalRuleAndTrashedInCloudFolderWithUnsyncedChildrenConflictRule),

			// TrashedInCloud
			typeof(SyncRules.RuleConflictRules.UploadTrashedInCloudAndUpdateCloudFileConflictRule),
			typeof(SyncRules.RuleConflictRules.UploadTrashedInCloudAndRenameCloudFileConflictRule),
			typeof(SyncRules.RuleConflictRules.UploadTrashedInCloudAndMoveCloudFileConflictRule),
			typeof(SyncRules.RuleConflictRules.CreateTrashedInCloudAndRenameCloudFolderConflictRule),
			typeof(SyncRules.RuleConflictRules.CreateTrashedInCloudAndMoveCloudFolderConflictRule),

			// LocalDelete/CloudUpdate, LocalDelete/CloudMove, LocalDelete/CloudRename
			typeof(SyncRules.OperationConflictRule.DeleteLocalFileAndUpdateCloudFileConflictRule),
			typeof(SyncRules.OperationConflictRule.DeleteLocalFileAndRenamedCloudFileConflictRule),
			typeof(SyncRules.OperationConflictRule.DeleteLocalFileAndMoveCloudFileConflictRule),

			typeof(SyncRules.RuleConflictRules.DeleteLocalFolderAndMoveCloudFolderConflictRule),
			typeof(SyncRules.RuleConflictRules.DeleteLocalFolderAndRenameCloudFolderConflictRule),

			// LocalMove/CloudTrash, LocalRename/CloudTrash
			typeof(SyncRules.RuleConflictRules.MoveLocalFileAndTrashCloudFileConflictRule),
			typeof(SyncRules.RuleConflictRules.RenameLocalFileAndTrashCloudFileConflictRule),

			// LocalUpdate/CloudTrashed, LocalDelete/CloudTrashed
			typeof(SyncRules.RuleConflictRules.UpdateLocalFileAndTrashCloudNodeConflictRule),
			typeof(SyncRules.RuleConflictRules.DeleteLocalFileAndTrashCloudNodeConflictRule),
			typeof(SyncRules.RuleConflictRules.DeleteLocalFolderAndTrashCloudNodeConflictRule)
		};
		/// <summary>
		/// Each list is scanned in the order it was supplied on every GetOperation call.
		/// </summary>
		private readonly IReadOnlyList<ICloudRule> _cloudRules;
		private readonly IReadOnlyList<IRuleConflictRule> _conflictRules;
		private readonly ILogger _logger;
		private readonly IReadOnlyList<ILocalRule> _localRules;
		/// <summary>
		/// Last-resort rule, used only when no other rule produced an operation, so GetOperation
		/// never returns null.
		/// </summary>
		private readonly DoNothingRule _doNothingRule;
		/// <summary>
		/// Used only for database-sourced events whose chosen operation would change the record's
		/// transfer type.
		/// </summary>
		private readonly FixTransferTypeRule _fixTransferTypeRule;

		/// <summary>
		/// Every argument is required; a null one throws ArgumentNullException, so the fields are
		/// never null afterwards.
		/// </summary>
		public Resolver(
			List<ILocalRule> localRules,
			List<ICloudRule> cloudRules,
			List<IRuleConflictRule> operationConflictRules,
			ILogger logger,
			DoNothingRule doNothingRule,
			FixTransferTypeRule fixTransferTypeRule
		)
		{
			_localRules = localRules ?? throw new ArgumentNullException(nameof(localRules));
			_cloudRules = cloudRules ?? throw new ArgumentNullException(nameof(cloudRules));
			_conflictRules = operationConflictRules ?? throw new ArgumentNullException(nameof(operationConflictRules));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_doNothingRule = doNothingRule ?? throw new ArgumentNullException(nameof(doNothingRule));
			_fixTransferTypeRule = fixTransferTypeRule ?? throw new ArgumentNullException(nameof(fixTransferTypeRule));
		}

		public async Task<Operation> GetOperation(
			[CanBeNull]
			Node cloudNode,
			[CanBeNull]
			Node lastSyncNode,
			[CanBeNull]
			FilesSyncRecord filesSyncRecord,
			SyncEvent syncEvent,
			CancellationToken cancellationToken
		)
		{
			// Local and cloud lists are scanned independently; each result is null when nothing
			// matched or every match attempt threw.
			var localRule = await GetMatchingRule(_localRules, cloudNode, lastSyncNode, filesSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);
			var cloudRule = await GetMatchingRule(_cloudRules, cloudNode, lastSyncNode, filesSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);
			// Either side may be null here; the conflict rules receive both so they can judge
			// pairs such as local rename against cloud rename.
			var operationConflictRule = await ResolveOperationConflict(_conflictRules, localRule, cloudRule, cloudNode, lastSyncNode, filesSyncRecord, cancellationToken).ConfigureAwait(false);
			// Priority is conflict rule, then local, then cloud. For example, a local
			// UploadFileRule and a cloud DownloadFileRule with no conflict rule claiming them
			// yields the local rule.
			var correctRule = operationConflictRule ?? (IRule)localRule ?? cloudRule;

			// A rule may match yet return no operation, and with no rule at all this stays null.
			var operation = correctRule?.GetOperation(cloudNode, lastSyncNode, filesSyncRecord);

			// NOTE: Before falling back to the default operation, let's be sure we're not transitioning from
			// one InSyncTransferStatus to another. No rule should be claiming these transitions, and we should
			// always fix them.
			if (operation == null)
			{
				// Retries with the local rule when the preferred rule produced nothing, such as a
				// conflict rule that declined to build an operation.
				correctRule = localRule;
				operation = correctRule?.GetOperation(cloudNode, lastSyncNode, filesSyncRecord);
			}
			if (operation == null)
			{
				// Then the cloud rule, so a usable operation from either side beats the do-nothing
				// fallback.
				correctRule = cloudRule;
				operation = correctRule?.GetOperation(cloudNode, lastSyncNode, filesSyncRecord);
			}

			// If the event is from the database then the rules generally won't do anything. The only acceptable
			// state transitions in this event are InSyncTransferStatus -> FileTransferStatus and InSyncTransferStatus -> FolderTransferStatus
			// (well we also allow InSyncTransferStatus to InSyncTransferStatus here, since that way this is a NOP). If we are reading
			// the database state then we should be guaranteed not to be in an indeterminate state and we can just ensure we're not transitioning
			// from one InSyncTransferStatus to another and that we're otherwise the same.
			if (syncEvent.EventSource.HasFlag(EventSource.Database) && filesSyncRecord != null && operation != null)
			{
				// Only database-sourced events with an existing record and an operation get here;
				// when the transfer types differ, the chosen operation is swapped for a
				// transfer-type fix.
				if (filesSyncRecord.TransferType != operation.TransferType)
				{
					// Captured before operation is overwritten, so the fix operation still carries
					// the transfer type the rule wanted.
					var transferType = operation.TransferType;
					// The cast below requires this rule to return a FixTransferTypeOperation,
					// otherwise it throws InvalidCastException.
					correctRule = _fixTransferTypeRule;
					operation = _fixTransferTypeRule.GetOperation(cloudNode, lastSyncNode, filesSyncRecord);
					((FixTransferTypeOperation)operation).TransferType = transferType;
				}
			}

			// Any path that reaches this point with a null operation ends here, so correctRule is
			// non-null when logged below.
			if (operation == null)
			{
				correctRule = _doNothingRule;
				operation = correctRule.GetOperation(cloudNode, lastSyncNode, filesSyncRecord);
			}

			// Logs the deciding rule's type name with the operation and event, which is the
			// easiest way to trace why a record took a given action.
			_logger.Debug("{rule} => {op} {syncEvent:l}", correctRule.GetType().Name, operation, syncEvent);

			return operation;
		}

		/// <summary>
		/// Throws ArgumentNullException on null rather than treating a missing operation as
		/// resolved.
		/// </summary>
		public bool IsResolved(Operation operation)
		{
			if (operation == null)
				throw new ArgumentNullException(nameof(operation));

			// Only these two operation types count as resolved; every other operation, including
			// ClearMetadataOperation, means the record still needs work.
			return operation is DoNothingOperation || operation is SetStatusToSyncedOperation;
		}

		/// <summary>
		/// Returns the first conflict rule that claims the local and cloud pair, or null when none
		/// does.
		/// </summary>
		private async Task<IRule> ResolveOperationConflict(
			IReadOnlyList<IRuleConflictRule> conflictRules,
			ILocalRule localRule,
			ICloudRule cloudRule,
			Node cloudNode,
			Node lastSyncNode,
			FilesSyncRecord filesSyncRecord,
			CancellationToken cancellationToken
		)
		{
			// Rules are awaited one at a time in list order, so an earlier rule shadows any later
			// one that would also accept the pair.
			foreach (var rule in conflictRules)
			{
				var canHandle = await rule.CanHandleConflict(localRule, cloudRule, cloudNode, lastSyncNode, filesSyncRecord, cancellationToken).ConfigureAwait(false);
				if (canHandle)
				{
					return rule;
				}
			}
			// Null tells GetOperation to fall back to the local rule, then the cloud rule.
			return null;
		}

		/// <summary>
		/// Shared first-match scan for both the local and the cloud rule lists.
		/// </summary>
		private async Task<T> GetMatchingRule<T>(
			IReadOnlyList<T> changeRules,
			Node cloudNode,
			Node lastSyncNode,
			FilesSyncRecord filesSyncRecord,
			SyncEvent syncEvent,
			CancellationToken cancellationToken
		)
			where T : IOperationRule
		{
			foreach (var rule in changeRules)
			{
				// A rule whose IsMatch throws is treated as a non-match, and the scan continues
				// with the next rule rather than failing the whole resolution.
				try
				{
					var isMatch = await rule.IsMatch(cloudNode, lastSyncNode, filesSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);
					if (isMatch)
					{
						return rule;
					}
				}
				catch (Exception)
				{
					// Records one crash health metric, tagged with the failing rule's type name,
					// for each exception.
					App.AddHealthMetricWithDimensions(HealthMetrics.CrashOperation.Rule, 1, new Dictionary<Enum, object>
					{
						{ Pivots.Info.Name, rule.GetType().Name }
					});
				}
			}
			// For these interface types default is null, which GetOperation reads as no match on
			// that side.
			return default;
		}
	}
}
