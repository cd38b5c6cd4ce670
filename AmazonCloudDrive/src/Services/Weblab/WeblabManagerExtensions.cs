/*
 * Extension methods on IWeblabManager that reduce a treatment assignment to its treatment string.
 * When no assignment or no treatment comes back, they fall back to a default, which is "C" unless
 * the caller passes another.
 */
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Weblab
{
    public static class WeblabManagerExtensions
    {
        /// <returns>Returns the treatment for the feature, or the default treatment if there is no assignment.</returns>
        public static async Task<string> GetTreatment(this IWeblabManager weblabManager, string weblabName,
            string defaultTreatment = "C")
        {
            if (weblabManager == null)
            {
                throw new ArgumentNullException(nameof(weblabManager));
            }
            if (weblabName == null)
            {
                throw new ArgumentNullException(nameof(weblabName));
            }
            if (defaultTreatment == null)
            {
                throw new ArgumentNullException(nameof(defaultTreatment));
            }

            // ConfigureAwait(false) resumes without the captured context. A null assignment and a
            // null Treatment both yield defaultTreatment.
            var assignment = await weblabManager.GetTreatmentAssignment(weblabName).ConfigureAwait(false);
            return assignment?.Treatment ?? defaultTreatment;
        }

        /// <summary>
        /// Matches GetTreatment in its null checks and fallback; the only difference is that it
        /// calls GetTreatmentAssignmentAndRecordTrigger.
        /// </summary>
        public static async Task<string> GetTreatmentAndRecordTrigger(this IWeblabManager weblabManager,
            string weblabName, string defaultTreatment = "C")
        {
            if (weblabManager == null)
            {
                throw new ArgumentNullException(nameof(weblabManager));
            }
            if (weblabName == null)
            {
                throw new ArgumentNullException(nameof(weblabName));
            }
            if (defaultTreatment == null)
            {
                throw new ArgumentNullException(nameof(defaultTreatment));
            }

            var assignment = await weblabManager.GetTreatmentAssignmentAndRecordTrigger(weblabName)
                .ConfigureAwait(false);
            // Example: an assignment whose Treatment is "T1" returns "T1", while a null assignment
            // with the default argument returns "C".
            return assignment?.Treatment ?? defaultTreatment;
        }
    }
}
