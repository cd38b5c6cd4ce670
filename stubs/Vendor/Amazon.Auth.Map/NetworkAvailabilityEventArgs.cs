// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): a network availability change.
using System;

namespace Amazon.Auth.Map
{
    public class NetworkAvailabilityEventArgs : EventArgs
    {
        public NetworkAvailabilityEventArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }

        public bool IsAvailable { get; }
    }
}
