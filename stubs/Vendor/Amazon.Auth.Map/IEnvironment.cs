// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the running environment the sign-in library reads.
namespace Amazon.Auth.Map
{
    public interface IEnvironment
    {
        /// <summary>The OS name and version.</summary>
        string OS { get; }

        /// <summary>The OS version (the app's support check and settings documents).</summary>
        System.Version OSVersion { get; }

        /// <summary>The machine's model, a word fit for a URL.</summary>
        string OSModel { get; }
    }
}
