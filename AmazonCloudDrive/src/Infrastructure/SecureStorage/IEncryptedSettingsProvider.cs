/*
 * Async named-setting store with string values and bool outcomes; SetAsync defaults to
 * SecurityLevel.Sensitive, and DeleteAllAsync takes no key.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Infrastructure.SecureStorage;

public interface IEncryptedSettingsProvider
{
    Task<string> GetAsync(string propertyName);

    Task<bool> SetAsync(string propertyName, string value, SecurityLevel level = SecurityLevel.Sensitive);

    Task<bool> DeleteAllAsync();

    Task<bool> ExistsAsync(string propertyName);
}
