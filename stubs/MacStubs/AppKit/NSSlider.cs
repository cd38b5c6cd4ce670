// Stands in for Xamarin.Mac AppKit.NSSlider, AppKit (macOS UI framework).
using System;
using System.Linq;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSSlider : NSControl
    {
        public NSSlider() { }
        public NSSlider(CGRect frameRect) : base(frameRect) { }
        protected internal NSSlider(NativeHandle handle) : base(handle) { }
        double _value;
        public override double DoubleValue { get => _value; set => _value = Math.Max(MinValue, Math.Min(MaxValue, value)); }
        public override string StringValue { get => _value.ToString(System.Globalization.CultureInfo.InvariantCulture); set => DoubleValue = double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0; }
        public virtual double MinValue { get; set; }
        public virtual double MaxValue { get; set; } = 1;
        public virtual nint TickMarksCount { get; set; }
        public virtual bool AllowsTickMarkValuesOnly { get; set; }
        public virtual NSTickMarkPosition TickMarkPosition { get; set; }
        public virtual bool IsVertical { get; set; }
        public virtual NSSliderType SliderType { get; set; }
        public virtual double ClosestTickMarkValueToValue(double value) => TickMarksCount < 2 ? value : MinValue + Math.Round((value - MinValue) / ((MaxValue - MinValue) / (TickMarksCount - 1))) * ((MaxValue - MinValue) / (TickMarksCount - 1));
        public virtual double TickMarkValue(nint index) => TickMarksCount < 2 ? MinValue : MinValue + index * ((MaxValue - MinValue) / (TickMarksCount - 1));
    }
}
