// Stands in for Xamarin.Mac CoreAnimation.CAPropertyAnimation, CoreAnimation (macOS layers).
using System;

namespace CoreAnimation
{
    public class CAPropertyAnimation : CAAnimation
    {
        public virtual string KeyPath { get; set; }
        public virtual bool Additive { get; set; }
        public virtual bool Cumulative { get; set; }
    }
}
