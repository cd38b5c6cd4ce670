/*
 * Extends the auth library's environment and domain provider contracts with OS limits and type,
 * invalid file names, localization, .NET and machine details, and link building.
 */
using System.Collections.Generic;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Helpers;
using Amazon.Auth.Map;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// The base is fully qualified because inside this namespace the simple name IEnvironment
    /// resolves to this interface itself, not to the one imported by the using directive.
    /// </summary>
    public interface IEnvironment : Amazon.Auth.Map.IEnvironment
    {
        int OsFileNameLimit { get; }
        int OsFilePathLimit { get; }
        OSType OSType { get; }
        List<string> InvalidFileNames { get; }
        ILocalization Localization { get; }
        IDomainProvider DomainProvider { get; }
        string DotNet { get; }
        System.Version DotNetVersion { get; }
        string OSUserName { get; }
        string MachineName { get; }
    }
    
    /// <summary>
    /// The same qualification is needed here, because the simple name IDomainProvider would resolve
    /// to this interface itself.
    /// </summary>
    public interface IDomainProvider : Amazon.Auth.Map.IDomainProvider
    {
        string BuildLink(CloudDriveLink link);
    }
}
