// Stand-in for the maker's metrics client Amazon.Minerva (not to be had): builds the metrics client from its settings.
using Amazon.Minerva.Compliance;
using Amazon.Minerva.Transport;

namespace Amazon.Minerva.Api
{
    public class AmazonMinervaBuilder
    {
        internal string Region { get; private set; }
        internal string BuildType { get; private set; }
        internal string DeviceType { get; private set; }
        internal string SoftwareVersion { get; private set; }
        internal string DeviceId { get; private set; }
        internal string LogFilesDirectory { get; private set; }
        internal bool RunInitialUpload { get; private set; }
        internal IOAuthProvider OAuthProvider { get; private set; }
        internal IChildProfileVerifier ChildProfileVerifier { get; private set; }
        internal IUserControlVerifier UserControlVerifier { get; private set; }
        internal INonAnonymousCustomerIdProvider CustomerIdProvider { get; private set; }

        public AmazonMinervaBuilder WithRegion(string region) { Region = region; return this; }

        public AmazonMinervaBuilder WithBuildType(string buildType) { BuildType = buildType; return this; }

        public AmazonMinervaBuilder WithDeviceType(string deviceType) { DeviceType = deviceType; return this; }

        public AmazonMinervaBuilder WithSoftwareVersion(string version) { SoftwareVersion = version; return this; }

        public AmazonMinervaBuilder WithOAuthProvider(IOAuthProvider provider) { OAuthProvider = provider; return this; }

        public AmazonMinervaBuilder WithChildProfileVerifier(IChildProfileVerifier verifier) { ChildProfileVerifier = verifier; return this; }

        public AmazonMinervaBuilder WithUserControlVerifier(IUserControlVerifier verifier) { UserControlVerifier = verifier; return this; }

        public AmazonMinervaBuilder WithNonAnonymousCustomerIdProvider(INonAnonymousCustomerIdProvider provider) { CustomerIdProvider = provider; return this; }

        public AmazonMinervaBuilder WithNonAnonymousDeviceId(string deviceId) { DeviceId = deviceId; return this; }

        public AmazonMinervaBuilder WithLogFilesDirectory(string directory) { LogFilesDirectory = directory; return this; }

        public AmazonMinervaBuilder WithRunInitialUpload(bool runInitialUpload) { RunInitialUpload = runInitialUpload; return this; }

        public IAmazonMinerva Build() => new AmazonMinerva(this);
    }
}
