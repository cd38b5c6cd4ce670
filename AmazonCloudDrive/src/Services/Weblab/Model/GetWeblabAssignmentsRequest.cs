/*
 * Request listing the weblab names whose assignments are to be fetched, plus inherited base
 * fields.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.Weblab.Model
{
    [ExcludeFromCodeCoverage]
    public class GetWeblabAssignmentsRequest : WeblabRequestBase
    {
        public IEnumerable<string> Weblabs { get; set; }
    }
}
