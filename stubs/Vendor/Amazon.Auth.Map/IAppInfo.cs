// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the app facts the sign-in library reads.
namespace Amazon.Auth.Map
{
    public interface IAppInfo
    {
        string DeviceName { get; }

        bool RegisterDeviceNameWithPanda { get; }

        /// <summary>The folder the tokens are kept in.</summary>
        string LocalStoragePath { get; }
    }
}
