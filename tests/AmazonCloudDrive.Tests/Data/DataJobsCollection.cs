using Xunit;

namespace AmazonCloudDrive.Tests.Data
{
    /// <summary>
    /// The data jobs run the app's container, which the app keeps in App's statics: they run
    /// alone, with a local server of their own.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class DataJobsCollection : ICollectionFixture<LocalServerFixture>
    {
        public const string Name = "DataJobs";
    }
}
