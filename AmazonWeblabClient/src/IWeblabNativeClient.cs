using System;
using System.Threading.Tasks;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Safe .NET wrapper for Weblab Native client operations.
    /// </summary>
    public interface IWeblabNativeClient : IDisposable
    {
        /// <summary>
        /// Gets a treatment for an experiment, triggering it and recording the trigger.
        /// </summary>
        /// <param name="request">Treatment request containing experiment ID, customer ID, and marketplace ID</param>
        /// <returns>Treatment result with success status and treatment value or error information</returns>
        WeblabTreatmentResult GetTreatment(WeblabTreatmentRequest request);

        /// <summary>
        /// Gets a treatment without triggering the experiment, returning a token that can be
        /// used to record the trigger later via `RecordTrigger`.
        /// </summary>
        /// <param name="request">Treatment request containing experiment ID, customer ID, and marketplace ID</param>
        /// <returns>Treatment result with success status and treatment value or error information</returns>
        /// <remarks>
        /// The returned token is valid only until the wrapped treatment's NTD expires.
        /// Callers are responsible for tracking when the token expires (treatment NTD/expiry),
        /// keeping the token alongside the treatment for the experiment they triggered, keeping
        /// an eye on other affected behaviors that may hang off of the experiment and expiring them alongside,
        /// and expiring both together.
        ///
        /// In the unlikely event that a client cohabits in the same host environment and accesses/deletes
        /// the weblab download cache, the token can become compounded if the existing cache is deleted and
        /// subsequently a new cache is populated where the digest changed. If the token is reused (because the
        /// digest did not actually change) but triggered after the treatment NTD expired, the signal can get
        /// lost.
        /// </remarks>
        WeblabTreatmentWithTokenResult GetTreatmentWithToken(WeblabTreatmentRequest request);

        /// <summary>
        /// Records a trigger for an experiment using the (treatment, token) pair obtained
        /// via `GetTreatmentWithToken`.
        /// </summary>
        /// <param name="treatment">Treatment value returned by a successful `GetTreatmentWithToken` call</param>
        /// <param name="token">Opaque token returned by a successful `GetTreatmentWithToken` call</param>
        void RecordTrigger(int treatment, WeblabToken token);

        /// <summary>
        /// Flushes any pending requests or operations in the native client.
        /// </summary>
        /// <returns>A task that completes when the flush operation is finished</returns>
        Task FlushAsync();

        /// <summary>
        /// Sets a local override for an experiment, bypassing normal treatment assignment.
        /// </summary>
        /// <param name="experimentId">The experiment to override</param>
        /// <param name="treatment">The treatment value to force</param>
        void SetLocalOverride(string experimentId, int treatment);

        /// <summary>
        /// Removes a local override for an experiment.
        /// </summary>
        /// <param name="experimentId">The experiment override to remove</param>
        void RemoveLocalOverride(string experimentId);

        /// <summary>
        /// Checks if an experiment has a local override.
        /// </summary>
        /// <param name="experimentId">The experiment to check</param>
        /// <returns>True if an override exists, false otherwise</returns>
        bool HasLocalOverride(string experimentId);
    }

}
