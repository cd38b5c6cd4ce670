/*
 * Reports the current treatment of a weblab experiment, and through an observable stream reports
 * TreatmentChange values that pair the experiment with its old and new treatment.
 */
namespace Amazon.CloudDrive.Services.WeblabClient
{
    using Amazon.Weblab.Client;
    using System.Reactive.Subjects;

    public struct TreatmentChange
    {
        public readonly WeblabTreatment OldTreatment;
        public readonly WeblabTreatment NewTreatment;

        /// <summary>
        /// Assigns all three readonly fields. They can be set only here or in initializers, so a
        /// default TreatmentChange leaves every field at its default value.
        /// </summary>
        public TreatmentChange(WeblabExperiment experiment, WeblabTreatment oldTreatment, WeblabTreatment newTreatment)
        {
            this.Experiment = experiment;
            this.OldTreatment = oldTreatment;
            this.NewTreatment = newTreatment;
        }

        /// <summary>
        /// Declared after the constructor, but it is still one of the three fields the constructor
        /// assigns.
        /// </summary>
        public readonly WeblabExperiment Experiment;
    }

    public interface IWeblabExperimentHelper
    {
        WeblabTreatment GetTreatment(WeblabExperiment weblabExperiment);
        System.IObservable<TreatmentChange> GetTreatmentAsObservable(WeblabExperiment experiment);
    }
}
