/*
 * Init-only holder pairing an experiment with its earlier and new treatment for change observers.
 */
using Amazon.Weblab.Client;

namespace Amazon.CloudDrive.Services.WeblabClient
{
    public class TreatmentChange
    {
        public WeblabExperiment Experiment { get; init; }

        public WeblabTreatment PreviousTreatment { get; init; }

        public WeblabTreatment NewTreatment { get; init; }
    }
}
