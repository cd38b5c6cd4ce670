// Stands in for Xamarin.Mac Security.SecKind, Security (macOS keychain).
using System;

namespace Security
{
    public enum SecKind
    {
        GenericPassword,
        InternetPassword,
        Certificate,
        Key,
        Identity,
    }
}
