// Stand-in for the maker's metrics client Amazon.Minerva (not to be had): the predefined keys the metrics service adds to an event itself.
namespace Amazon.Minerva.Api
{
    public enum Predefined
    {
        None,
        Active,
        ActiveDevice,
        Android,
        Android2,
        BasicId,
        Cloudastructure,
        Coral,
        Country,
        Database,
        HealthSharedMetricsBackup,
        HealthSharedMetricsPackage,
        HmdDefaultDevice,
        HmdDefaultUser,
        Item,
        Item3,
        Item7,
        Latency,
        Marketplace,
        Operational,
        PerformanceInsights,
        Success,
        TPS,
        Title,
    }
}
