using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure.SecureStorage;
using Foundation;
using Serilog;
using Security;

namespace Amazon.CloudDrive.Mac.Infrastructure.SecureStorage
{
    /// <summary>
    /// macOS implementation of secure storage using Keychain Services
    /// </summary>
    public class MacSecureStorage : ISecureStorage
    {
        /// <summary>
        /// Every entry shares this service name and is told apart by its Account, so renaming it
        /// leaves all earlier stored values unreachable.
        /// </summary>
        private const string KeychainServiceName = "com.amazon.clouddrive.mac.settings";
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="MacSecureStorage"/> class.
        /// </summary>
        /// <param name="logger">The logger instance</param>
        public MacSecureStorage(ILogger logger)
        {
            // A null logger fails here rather than at the first log call inside a try block, where
            // it would be caught and turn into a false result.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Stores a value securely
        /// </summary>
        /// <param name="key">The key to store the value under</param>
        /// <param name="value">The value to store</param>
        /// <param name="level">The security level</param>
        /// <returns>Task that completes when the value is stored</returns>
        public async Task<bool> StoreAsync(string key, string value, SecurityLevel level = SecurityLevel.Sensitive)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Failures inside the try are logged and reported as false; only a null key or value
            // throws to the caller.
            try
            {
                // Remove any existing entry for this key first
                await DeleteAsync(key);

                // Create a new SecRecord for storing the password
                var record = new SecRecord(SecKind.GenericPassword)
                {
                    Service = KeychainServiceName,
                    Account = key,
                    ValueData = NSData.FromString(value),
                    Accessible = GetAccessibilityLevel(level),
                };

                // Add the record to the keychain
                var result = SecKeyChain.Add(record);

                // Because the old entry was removed first, a failed add leaves no value for the
                // key, not the previous one.
                if (result != SecStatusCode.Success)
                {
                    _logger.Error($"Failed to store value in Keychain for key '{key}': {result}");
                    return false;
                }

                _logger.Debug($"Successfully stored value in Keychain for key '{key}'");
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Exception storing value in Keychain for key '{key}'");
                return false;
            }
        }

        /// <summary>
        /// Retrieves a value from secure storage
        /// </summary>
        /// <param name="key">The key to retrieve</param>
        /// <returns>The retrieved value, or null if not found</returns>
        public async Task<string> RetrieveAsync(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));

            try
            {
                // Create a search record
                var record = new SecRecord(SecKind.GenericPassword)
                {
                    Service = KeychainServiceName,
                    Account = key,
                };

                // Query the keychain
                var result = SecKeyChain.QueryAsData(record);

                // An empty stored string comes back as null, the same as a missing key.
                if (result == null || result.Length == 0)
                {
                    _logger.Debug($"No value found in Keychain for key '{key}'");
                    return null;
                }

                // Convert the data back to a string
                var value = NSString.FromData(result, NSStringEncoding.UTF8).ToString();
                _logger.Debug($"Successfully retrieved value from Keychain for key '{key}'");
                return value;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Exception retrieving value from Keychain for key '{key}'");
                return null;
            }
        }

        /// <summary>
        /// Deletes a value from secure storage
        /// </summary>
        /// <param name="key">The key to delete</param>
        /// <returns>Task that completes when the value is deleted</returns>
        public async Task<bool> DeleteAsync(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));

            try
            {
                // Create a search record to find the item to delete
                var record = new SecRecord(SecKind.GenericPassword)
                {
                    Service = KeychainServiceName,
                    Account = key,
                };

                var result = SecKeyChain.Remove(record);

                // A missing item counts as success, so deleting twice returns true and StoreAsync
                // can always clear first.
                if (result == SecStatusCode.Success || result == SecStatusCode.ItemNotFound)
                {
                    _logger.Debug($"Successfully deleted value from Keychain for key '{key}' (status: {result})");
                    return true;
                }

                // A false return here does not stop StoreAsync, which goes on to the add and
                // reports that result instead.
                _logger.Error($"Failed to delete value from Keychain for key '{key}': {result}");
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Exception deleting value from Keychain for key '{key}'");
                return false;
            }
        }

        /// <summary>
        /// Checks if a key exists in secure storage
        /// </summary>
        /// <param name="key">The key to check</param>
        /// <returns>True if the key exists, false otherwise</returns>
        public async Task<bool> ExistsAsync(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));

            try
            {
                var value = await RetrieveAsync(key);
                // A stored empty string reports false, since RetrieveAsync maps empty data to
                // null.
                return !string.IsNullOrEmpty(value);
            }
            catch (Exception)
            {
                // RetrieveAsync already turns keychain errors into null, so this mainly covers
                // anything it still throws.
                return false;
            }
        }

        /// <summary>
        /// Converts SecurityLevel to Keychain accessibility
        /// </summary>
        /// <param name="level">The security level</param>
        /// <returns>The corresponding Keychain accessibility value</returns>
        private SecAccessible GetAccessibilityLevel(SecurityLevel level)
        {
            // Critical values can be read only while the device is unlocked; Sensitive and any
            // other level stay readable after the first unlock until restart.
            return level switch
            {
                SecurityLevel.Critical => SecAccessible.WhenUnlocked,
                SecurityLevel.Sensitive => SecAccessible.AfterFirstUnlock,
                _ => SecAccessible.AfterFirstUnlock,
            };
        }
    }
}
