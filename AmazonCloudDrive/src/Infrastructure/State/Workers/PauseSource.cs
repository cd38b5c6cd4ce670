/*
 * Pause reasons as flags starting at bit 3: service 8, network 16, user 32; combined values are
 * sums, such as UserAndServicePaused 40.
 */
using System;

namespace Amazon.CloudDrive.Infrastructure.State.Workers;

[Flags]
public enum PauseSource
{
    None = 0,
    ServicePaused = 1 << 3,
    NetworkPaused = 1 << 4,
    SystemPaused = NetworkPaused | ServicePaused,
    UserPaused = 1 << 5,
    UserAndServicePaused = UserPaused | ServicePaused,
    UserAndNetworkPaused = UserPaused | NetworkPaused
}
