/*
 * Async key-value storage with bool outcomes, plus SecurityLevel: Critical 0, Sensitive 1 (the
 * StoreAsync default) and Standard 2.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Infrastructure.SecureStorage;

public interface ISecureStorage
{
    Task<bool> StoreAsync(string key, string value, SecurityLevel level = SecurityLevel.Sensitive);

    Task<string> RetrieveAsync(string key);

    Task<bool> DeleteAsync(string key);

    Task<bool> ExistsAsync(string key);
}

public enum SecurityLevel
{
    Critical,
    Sensitive,
    Standard
}
