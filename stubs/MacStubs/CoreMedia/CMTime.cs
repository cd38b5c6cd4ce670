// Stands in for Xamarin.Mac CoreMedia.CMTime, CoreMedia (macOS media time).
using System;

namespace CoreMedia
{
    public struct CMTime
    {
        public long Value;
        public int TimeScale;
        public CMTime(long value, int timescale) { Value = value; TimeScale = timescale; }
        public static CMTime FromSeconds(double seconds, int preferredTimeScale) => new CMTime((long)(seconds * preferredTimeScale), preferredTimeScale);
        /// <summary>
        /// A zero time scale gives 0 here; CoreMedia gives NaN.
        /// </summary>
        public double Seconds => TimeScale == 0 ? 0 : (double)Value / TimeScale;
        public static readonly CMTime Zero = new CMTime(0, 1);
    }
}
