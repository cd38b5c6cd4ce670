/*
 * Container of outage regions; the constructor gives a new instance an empty, non-null list.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    using System.Collections.Generic;

    public class Outages
    {
        public List<OutageRegion> Regions { get; set; }

        public Outages()
        {
            Regions = new List<OutageRegion>();
        }
    }
}
