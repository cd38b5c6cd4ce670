/*
 * Pairs a device identifier with a file identifier and converts between that pair and the text
 * form device_file. TryParse reads the text, ToString writes and caches it, and equality compares
 * both parts as strings.
 */
using JetBrains.Annotations;
using System;

namespace Amazon.CloudDrive.Services.FileSystem.Model
{
    public sealed class SystemFileIdentifier
    {
        /// <summary>
        /// Multiplier applied to the device hash before it is combined with the file hash.
        /// </summary>
        private const int PrimeNumber = 8191;
        private const char Separator = '_';
        private string _systemFileIdentifier;

        public SystemFileIdentifier(string deviceIdentifier, string fileIdentifier)
        {
            if (deviceIdentifier == null) throw new ArgumentNullException(nameof(deviceIdentifier));
            if (fileIdentifier == null) throw new ArgumentNullException(nameof(fileIdentifier));

            DeviceIdentifier = deviceIdentifier;
            FileIdentifier = fileIdentifier;
        }


        [CanBeNull]
        public string DeviceIdentifier { get; }

        [CanBeNull]
        public string FileIdentifier { get; }

        public static bool TryParse([CanBeNull] string fileIdString, out SystemFileIdentifier systemFileIdentifier)
        {
            // Callers always get a non-null object back; on failure it holds two empty parts.
            systemFileIdentifier = new SystemFileIdentifier(string.Empty, string.Empty);

            if (fileIdString == null)
            {
                return false;
            }

            // The split must give exactly two parts: "dev_file" parses, "_file" parses with an
            // empty device, and "a_b_c" or a string with no separator fails.
            var parts = fileIdString.Split(Separator);

            // Empty DeviceId is considered a valid case since mobile devices don't set deviceId currently, null is not valid cases.
            if (parts.Length != 2)
            {
                App.Logger.Error("Failed to parse fileId. Either DeviceIdentifier or FileIdentifier is missing");
                return false;
            }

            systemFileIdentifier = new SystemFileIdentifier(parts[0], parts[1]);

            return true;
        }

        public override string ToString()
        {
            // Built on first call and then reused; both parts are set only in the constructor.
            return _systemFileIdentifier ?? (_systemFileIdentifier = $"{DeviceIdentifier}{Separator}{FileIdentifier}");
        }

        public override bool Equals([CanBeNull] object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;

            var otherSystemFileIdentifier = obj as SystemFileIdentifier;

            return otherSystemFileIdentifier != null && Equals(otherSystemFileIdentifier);
        }

        private bool Equals(SystemFileIdentifier otherSystemFileIdentifier)
        {
            // Empty parts never match: two instances both holding an empty device part are
            // unequal, though Equals(object) still returns true for the same reference.
            return !string.IsNullOrEmpty(DeviceIdentifier) && !string.IsNullOrEmpty(otherSystemFileIdentifier.DeviceIdentifier) && Equals(DeviceIdentifier, otherSystemFileIdentifier.DeviceIdentifier) &&
                   !string.IsNullOrEmpty(FileIdentifier) && !string.IsNullOrEmpty(otherSystemFileIdentifier.FileIdentifier) && Equals(FileIdentifier, otherSystemFileIdentifier.FileIdentifier);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = DeviceIdentifier?.GetHashCode() ?? 0;
                hashCode = (PrimeNumber * hashCode) ^ FileIdentifier?.GetHashCode() ?? 0;
                return hashCode;
            }
        }
    }
}
