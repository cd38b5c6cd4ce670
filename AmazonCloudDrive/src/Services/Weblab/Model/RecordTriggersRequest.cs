/*
 * Adds a set of triggers to the session, marketplace, directed id and stage values inherited from
 * the request base.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.Weblab.Model
{
    [ExcludeFromCodeCoverage(Justification = "Model class. Required to call Weblab's API.")]
    public class RecordTriggersRequest : WeblabRequestBase
    {
        public IEnumerable<Trigger> Triggers { get; set; }
    }
}
