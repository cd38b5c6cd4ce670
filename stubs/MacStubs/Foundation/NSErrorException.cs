// Stands in for Xamarin.Mac Foundation.NSErrorException, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSErrorException : Exception
    {
        public NSErrorException(NSError error) : base(error?.LocalizedDescription) { Error = error; }
        public NSError Error { get; }
        public nint Code => Error?.Code ?? 0;
        public string Domain => Error?.Domain;
    }
}
