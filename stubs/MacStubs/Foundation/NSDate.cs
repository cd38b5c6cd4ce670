// Stands in for Xamarin.Mac Foundation.NSDate, Foundation (macOS base framework): holds a UTC time.
using System;

namespace Foundation
{
    public class NSDate : NSObject, IComparable<NSDate>
    {
        static readonly DateTime Reference = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public NSDate() : this(DateTime.UtcNow) { }
        NSDate(DateTime utc) { Utc = utc; }
        internal DateTime Utc { get; }
        public static NSDate Now => new NSDate();
        public static NSDate DistantFuture => new NSDate(DateTime.MaxValue);
        public static NSDate DistantPast => new NSDate(DateTime.MinValue);
        public double SecondsSinceReferenceDate => (Utc - Reference).TotalSeconds;
        public double SecondsSince1970 => (Utc - DateTime.UnixEpoch).TotalSeconds;
        public static NSDate FromTimeIntervalSinceNow(double seconds) => new NSDate(DateTime.UtcNow.AddSeconds(seconds));
        public static NSDate FromTimeIntervalSince1970(double seconds) => new NSDate(DateTime.UnixEpoch.AddSeconds(seconds));
        public static NSDate FromTimeIntervalSinceReferenceDate(double seconds) => new NSDate(Reference.AddSeconds(seconds));
        public NSDate AddSeconds(double seconds) => new NSDate(Utc.AddSeconds(seconds));
        public double GetSecondsSince(NSDate other) => (Utc - other.Utc).TotalSeconds;
        public static implicit operator DateTime(NSDate date) => date == null ? default : date.Utc;
        public static implicit operator NSDate(DateTime date) => new NSDate(date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : DateTime.SpecifyKind(date, DateTimeKind.Utc));
        public int CompareTo(NSDate other) => Utc.CompareTo(other?.Utc ?? DateTime.MinValue);
        public override bool Equals(NSObject obj) => obj is NSDate other && other.Utc == Utc;
        public override int GetHashCode() => Utc.GetHashCode();
        public override string ToString() => Utc.ToString("yyyy-MM-dd HH:mm:ss +0000");
    }
}
