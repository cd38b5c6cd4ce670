/*
 * Base for observable transfer states. It holds a TransferStats instance and turns its completed,
 * remaining, failed and total counts into an aggregated state, a whole-number completion
 * percentage and a localized summary string. EvaluateState performs that derivation and must be
 * called after the stats change. The derived properties raise change notifications only when their
 * values differ.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Diagnostics.Xray.Models;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Resources;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    public abstract class TransferState : ReactiveLiteObject, ITransferState
    {
        private const string StatsSeparator = ", ";

        private AggregatedTransferState _aggregatedTransferState;

        private int _percentageCompleted;

        private string _statsSummary;

        protected TransferState()
        {
            Stats = new TransferStats();
            // Stays Preparing until the first EvaluateState call.
            State = AggregatedTransferState.Preparing;
        }

        [NotNull]
        public ITransferStats Stats { get; }


        public AggregatedTransferState State
        {
            get => _aggregatedTransferState;
            private set => this.RaiseAndSetIfChanged(ref _aggregatedTransferState, value);
        }

        public int PercentageCompleted
        {
            get => _percentageCompleted;
            private set => this.RaiseAndSetIfChanged(ref _percentageCompleted, value);
        }

        public string StatsSummary
        {
            get => _statsSummary;
            private set => this.RaiseAndSetIfChanged(ref _statsSummary, value);
        }


        public virtual void EvaluateState()
        {
            double percentage;
            var current = Stats;

            // Logic is that if there are items then:
            // * Every item has completed --> Completed  / CompletedWithErrors
            // * The transfer is still going on --> InProgress / InProgressWithErrors
            // * Every item is in removed or failed state --> Failed state

            if (current.CompletedCount > 0 && current.RemainingCount == 0 && current.FailedCount == 0)
            {
                State = AggregatedTransferState.Completed;
            }
            else if (current.FailedCount > 0 && current.RemainingCount == 0 && current.CompletedCount > 0)
            {
                State = AggregatedTransferState.CompletedWithFailures;
            }
            else if (current.RemainingCount > 0 && current.FailedCount == 0)
            {
                State = AggregatedTransferState.InProgress;
            }
            else if (current.RemainingCount > 0 && current.FailedCount > 0)
            {
                State = AggregatedTransferState.InProgressWithFailures;
            }
            else if (current.FailedCount > 0 && current.RemainingCount == 0 && current.CompletedCount == 0)
            {
                State = AggregatedTransferState.Failed;
            }
            else
            {
                State = AggregatedTransferState.Unknown;
            }

            // Uses TotalCount as the denominator, with zero guarded. For example, 2 completed of 3
            // total gives 66.67, floored to 66.
            percentage = Stats.TotalCount == 0 ? 0 : Math.Floor((double)Stats.CompletedCount / Stats.TotalCount * 100);

            // Clamped to 0..100 before the cast to int.
            PercentageCompleted = (int)Math.Max(Math.Min(percentage, 100), 0);
            StatsSummary = GetStatsSummary(Stats);
        }

        /// <summary>
        /// Adds localized parts for completed, remaining and failed counts in that order, skipping
        /// any that are zero. Singular or plural resources are chosen for completed and failed; all
        /// zero counts give an empty string.
        /// </summary>
        private static string GetStatsSummary(ITransferStats currentStats)
        {
            var texts = new List<string>();
            if (currentStats.CompletedCount > 0)
            {
                var completed = currentStats.CompletedCount == 1 ? string.Format(Strings.clouddrive_desktop_tooltip_hover_singular_completed, currentStats.CompletedCount) : string.Format(Strings.clouddrive_desktop_tooltip_hover_plural_completed, currentStats.CompletedCount);
                texts.Add(completed);
            }

            if (currentStats.RemainingCount > 0)
            {
                texts.Add(string.Format(Strings.clouddrive_desktop_tooltip_hover_remaining, currentStats.RemainingCount));
            }

            if (currentStats.FailedCount > 0)
            {
                var failed = currentStats.FailedCount == 1 ? string.Format(Strings.clouddrive_desktop_tooltip_hover_singular_error, currentStats.FailedCount) : string.Format(Strings.clouddrive_desktop_tooltip_hover_plural_errors, currentStats.FailedCount);
                texts.Add(failed);
            }

            return string.Join(StatsSeparator, texts);
        }
    }
}
