// Stand-in for the maker's metrics client Amazon.Minerva (not to be had): the metrics client.
using System.Threading;

namespace Amazon.Minerva.Api
{
    public interface IAmazonMinerva
    {
        void Record(MetricEvent metricEvent);

        void ShutdownWithUpload(CancellationToken cancellationToken);
    }
}
