/*
 * Feature states; Hidden, as value 0, is the default.
 */
using System.Reactive.Linq;

namespace Amazon.CloudDrive.Services.Photos
{
    public enum AccountFeatureState
    {
        Hidden,
        Enabled,
        Disabled,
        Unknown
    }
}
