// Stands in for Xamarin.Mac Security.SecRecord, Security (macOS keychain): a keychain entry: kind, service, account, value.
using System;
using Foundation;

namespace Security
{
    public class SecRecord
    {
        public SecRecord(SecKind secKind) { Kind = secKind; }
        public SecKind Kind { get; }
        public string Service { get; set; }
        public string Account { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string AccessGroup { get; set; }
        public NSData ValueData { get; set; }
        public NSData Generic { get; set; }
        public SecAccessible Accessible { get; set; }
        public bool? Synchronizable { get; set; }
    }
}
