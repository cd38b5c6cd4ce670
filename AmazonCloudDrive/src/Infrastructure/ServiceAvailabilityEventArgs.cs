/*
 * Carries an availability flag and an optional message; ServiceDetector publishes one of these on
 * every IsAvailable assignment, and the single-argument constructor leaves the message null.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure
{
    public class ServiceAvailabilityEventArgs
    {
        public bool IsAvailable { get; set; }

        [CanBeNull]
        public KillMessageSettings AvailabilityMessage { get; set; }

        public ServiceAvailabilityEventArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }

        public ServiceAvailabilityEventArgs(bool isAvailable, [CanBeNull] KillMessageSettings availabilityMessage)
        {
            IsAvailable = isAvailable;
            AvailabilityMessage = availabilityMessage;
        }
    }
}
