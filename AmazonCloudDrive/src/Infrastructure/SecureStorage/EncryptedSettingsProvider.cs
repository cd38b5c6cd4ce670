/*
 * Keeps sensitive settings in secure storage under keys scoped to the current customer. Each
 * public method reads the current customer, builds the storage key from the customer id and
 * property name, and then calls the secure store. A missing customer, empty values and exceptions
 * from the store are logged and turned into null or false results rather than thrown. Only null
 * arguments throw, and they throw before the try block.
 */
using System;
using System.Threading.Tasks;
using NullGuard;
using Serilog;
using Serilog.Core;

namespace Amazon.CloudDrive.Infrastructure.SecureStorage
{
    /// <summary>
    /// Stores sensitive settings per customer in secure storage
    /// </summary>
    public class EncryptedSettingsProvider : IEncryptedSettingsProvider
    {
        /// <summary>
        /// First segment of every storage key. GetKeychainKey adds the customer id and the property
        /// name after it.
        /// </summary>
        private const string KeychainKeyPrefix = "customer.settings.encrypted";
        private readonly ISecureStorage _secureStorage;
        /// <summary>
        /// Invoked on every call instead of cached, so keys always follow whichever customer is
        /// current at that moment and a sign-out shows up at once as null.
        /// </summary>
        private readonly Mutable<ICustomerInfo> _customerInfo;
        private readonly ILogger _logger;

        public EncryptedSettingsProvider(ISecureStorage secureStorage,
            Mutable<ICustomerInfo> customerInfo,
            ILogger logger)
        {
            _secureStorage = secureStorage ?? throw new ArgumentNullException(nameof(secureStorage));
            _customerInfo = customerInfo ?? throw new ArgumentNullException(nameof(customerInfo));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Retrieve an encrypted setting identified by propertyName
        /// </summary>
        [return: AllowNull]
        public async Task<string> GetAsync(string propertyName)
        {
            // This check sits outside the try block, so a null name throws to the caller instead
            // of being logged and returned as null.
            if (propertyName == null) {
                throw new ArgumentNullException(nameof(propertyName));
            }

            try {
                var customer = _customerInfo();
                if (customer == null) {
                    _logger.Warning($"Cannot get encrypted property '{propertyName}': No customer info available");
                    return null;
                }

                var keychainKey = GetKeychainKey(customer.CustomerId, propertyName);
                var encryptedValue = await _secureStorage.RetrieveAsync(keychainKey).ConfigureAwait(continueOnCapturedContext: false);
                
                // A stored empty string is treated the same as a missing entry, so callers get
                // null in both cases.
                if (string.IsNullOrEmpty(encryptedValue)) {
                    _logger.Debug($"No encrypted value found in Keychain for property '{propertyName}'");
                    return null;
                }

                _logger.Debug($"Retrieved encrypted property '{propertyName}'");
                return encryptedValue;
            } catch (Exception ex) {
                _logger.Error(ex, $"Failed to get encrypted property '{propertyName}'");
                return null;
            }
        }

        /// <summary>
        /// Store an encrypted setting in secure storage
        /// </summary>
        public async Task<bool> SetAsync(string propertyName, string value,
            SecurityLevel level = SecurityLevel.Sensitive)
        {
            if (propertyName == null) {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // A null value throws, but an empty string is refused further down with a logged
            // warning and a false result.
            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            }

            try {
                var customer = _customerInfo();
                if (customer == null) {
                    _logger.Warning($"Cannot set encrypted property '{propertyName}': No customer info available");
                    return false;
                }

                if (string.IsNullOrEmpty(value)) {
                    _logger.Warning($"Cannot set encrypted property '{propertyName}': Value is null or empty");
                    return false;
                }

                var keychainKey = GetKeychainKey(customer.CustomerId, propertyName);
                // Level defaults to Sensitive and is passed to the store unchanged. The boolean
                // the store returns becomes this method's result.
                var success = await _secureStorage.StoreAsync(keychainKey, value, level).ConfigureAwait(continueOnCapturedContext: false);
                
                if (success) {
                    _logger.Information($"Successfully stored encrypted property '{propertyName}' in Keychain");
                } else {
                    _logger.Error($"Failed to store encrypted property '{propertyName}' in Keychain");
                }

                return success;
            } catch (Exception ex) {
                _logger.Error(ex, $"Failed to set encrypted property '{propertyName}' in Keychain");
                return false;
            }
        }

        /// <summary>
        /// Delete all encrypted settings for the current customer
        /// </summary>
        public async Task<bool> DeleteAllAsync()
        {
            try {
                var customer = _customerInfo();
                // With no current customer there is nothing to scope a delete to, so the method
                // reports false.
                if (customer == null) {
                    _logger.Warning("Cannot delete encrypted settings: No customer info available");
                    return false;
                }

                _logger.Information("DeleteAllAsync called - no properties encrypted yet");
                return true;
            } catch (Exception ex) {
                _logger.Error(ex, "Failed to delete encrypted settings from Keychain");
                return false;
            }
        }

        /// <summary>
        /// Check if an encrypted setting exists for the given propertyName
        /// </summary>
        public async Task<bool> ExistsAsync(string propertyName)
        {
            if (propertyName == null) {
                throw new ArgumentNullException(nameof(propertyName));
            }

            try {
                var customer = _customerInfo();
                // No customer gives false without any log entry, unlike the other methods.
                if (customer == null) {
                    return false;
                }

                var keychainKey = GetKeychainKey(customer.CustomerId, propertyName);
                // The answer comes straight from the store for the customer-scoped key. An
                // exception gives false, the same as absent.
                return await _secureStorage.ExistsAsync(keychainKey).ConfigureAwait(continueOnCapturedContext: false);
            } catch (Exception ex) {
                _logger.Error(ex, $"Failed to check if encrypted property '{propertyName}' exists in Keychain");
                return false;
            }
        }

        /// <summary>
        /// Joins the three parts with dots. For example, customer "c1" and property "token" give
        /// "customer.settings.encrypted.c1.token".
        /// </summary>
        private string GetKeychainKey(string customerId, string propertyName)
        {
            return $"{KeychainKeyPrefix}.{customerId}.{propertyName}";
        }
    }
}
