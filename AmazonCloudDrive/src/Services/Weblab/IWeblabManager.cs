/*
 * Declares lookup of weblab treatment assignments and recording of triggers. These are offered
 * together and as separate calls, with RecordTrigger reporting a bool. InitializeWeblabs takes a
 * list of active names, and a whole-cache refresh runs asynchronously.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Weblab
{
    using System.Collections.Generic;
    using Model;

    public interface IWeblabManager
    {
        Task<Assignment> GetTreatmentAssignmentAndRecordTrigger(string weblabName);
        Task<bool> RecordTrigger(string weblabName, Assignment assignment);
        Task<Assignment> GetTreatmentAssignment(string weblabName);
        void InitializeWeblabs(IEnumerable<string> activeWeblabNames);
        Task UpdateAllCacheFromService();
    }
}
