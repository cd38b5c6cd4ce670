using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Diagnostics.Xray
{
    /// <summary>
    /// Method to create report details.
    /// </summary>
    public interface IXrayReport
    {
        /// <summary>
        /// Creates a number of json objects for a given xray request type.
        /// </summary>
        Task<IEnumerable<JObject>> CreateReportData();
    }
}
