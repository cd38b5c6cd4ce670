/*
 * Holds one experiment assignment read from a JSON payload, with each property mapped to a JSON
 * key of the same name. Both constructors fill in fixed defaults for allocation version, trigger
 * flag and hash token. The parameterless one also defaults the treatment, while the other takes an
 * explicit treatment that must not be null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Weblab.Model
{
    [ExcludeFromCodeCoverage(Justification = "Model class for deserializing weblab legacy endpoint payloads.")]
    public class Assignment
    {
        public Assignment()
        {
            AllocationVersion = DefaultAllocationVersion;
            MayTrigger = DefaultWeblabAssignmentMayTrigger;
            Treatment = DefaultWeblabTreatment;
            WeblabAllocationHashToken = DefaultWeblabAllocationHashToken;
        }

        public Assignment(string weblabTreatment)
        {
            // Only null is rejected; an empty treatment string is stored as given.
            if (weblabTreatment == null) throw new ArgumentNullException(nameof(weblabTreatment));

            AllocationVersion = DefaultAllocationVersion;
            MayTrigger = DefaultWeblabAssignmentMayTrigger;
            Treatment = weblabTreatment;
            WeblabAllocationHashToken = DefaultWeblabAllocationHashToken;
        }

        [JsonProperty("AllocationVersion")]
        public string AllocationVersion { get; set; }

        private const string DefaultAllocationVersion = "DefaultAllocationVersion";

        [JsonProperty("MayTrigger")]
        public bool MayTrigger { get; set; }

        private const bool DefaultWeblabAssignmentMayTrigger = false;

        [JsonProperty("Treatment")]
        public string Treatment { get; set; }

        /// <summary>
        /// The default treatment "C" is the control name that WeblabDesktopClient also maps to
        /// Control for start-option overrides.
        /// </summary>
        private const string DefaultWeblabTreatment = "C";

        [JsonProperty("WeblabAllocationHashToken")]
        public string WeblabAllocationHashToken { get; set; }

        private const string DefaultWeblabAllocationHashToken = "CustomerId";
    }
}
