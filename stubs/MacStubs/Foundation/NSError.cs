// Stands in for Xamarin.Mac Foundation.NSError, Foundation (macOS base framework): keeps domain, code and user info.
using System;

namespace Foundation
{
    public class NSError : NSObject
    {
        public static readonly NSString NSCocoaErrorDomain = new NSString("NSCocoaErrorDomain");
        public NSError() { }
        public NSError(NSString domain, nint code, NSDictionary userInfo = null) { Domain = domain; Code = code; UserInfo = userInfo ?? new NSDictionary(); }
        public static NSError FromDomain(NSString domain, nint code, NSDictionary userInfo = null) => new NSError(domain, code, userInfo);
        public string Domain { get; }
        public nint Code { get; }
        public NSDictionary UserInfo { get; } = new NSDictionary();
        public virtual string LocalizedDescription => UserInfo?["NSLocalizedDescription"]?.ToString() ?? $"The operation couldn't be completed. ({Domain} error {Code}.)";
        public override string ToString() => LocalizedDescription;
        public virtual string HelpAnchor => UserInfo?["NSHelpAnchor"]?.ToString();
        public virtual string LocalizedFailureReason => UserInfo?["NSLocalizedFailureReason"]?.ToString();
        public virtual string LocalizedRecoverySuggestion => UserInfo?["NSLocalizedRecoverySuggestion"]?.ToString();
    }
}
