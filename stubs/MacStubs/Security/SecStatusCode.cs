// Stands in for Xamarin.Mac Security.SecStatusCode, Security (macOS keychain).
using System;

namespace Security
{
    public enum SecStatusCode
    {
        Success = 0,
        Param = -50,
        Allocate = -108,
        NotAvailable = -25291,
        AuthFailed = -25293,
        DuplicateItem = -25299,
        ItemNotFound = -25300,
        InteractionNotAllowed = -25308,
        Decode = -26275,
    }
}
