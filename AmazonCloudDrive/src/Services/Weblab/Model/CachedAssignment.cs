/*
 * Extends an assignment with the time it was last updated so it can be cached locally as JSON. The
 * copy constructor takes the four base values from an existing assignment.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Weblab.Model
{
    [ExcludeFromCodeCoverage(Justification = "Model class for serializing weblab assignments to be cached locally.")]
    public class CachedAssignment : Assignment
    {
        /// <summary>
        /// Runs the base defaults, so values absent from cached JSON keep them.
        /// </summary>
        public CachedAssignment() { }

        public CachedAssignment(Assignment assignment, DateTimeOffset lastUpdated)
        {
            if (assignment == null) throw new ArgumentNullException(nameof(assignment));

            // Base class properties
            AllocationVersion = assignment.AllocationVersion;
            MayTrigger = assignment.MayTrigger;
            Treatment = assignment.Treatment;
            WeblabAllocationHashToken = assignment.WeblabAllocationHashToken;

            // This class properties
            LastUpdated = lastUpdated;
        }

        [JsonProperty("LastUpdated")]
        public DateTimeOffset LastUpdated { get; set; }
    }
}
