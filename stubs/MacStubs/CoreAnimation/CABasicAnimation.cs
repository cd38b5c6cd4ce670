// Stands in for Xamarin.Mac CoreAnimation.CABasicAnimation, CoreAnimation (macOS layers).
using System;
using Foundation;

namespace CoreAnimation
{
    public class CABasicAnimation : CAPropertyAnimation
    {
        public CABasicAnimation() { }
        public static CABasicAnimation FromKeyPath(string path) => new CABasicAnimation { KeyPath = path };
        public virtual NSObject From { get; set; }
        public virtual NSObject To { get; set; }
        public virtual NSObject By { get; set; }
        public virtual T GetFromAs<T>() where T : NSObject => From as T;
        public virtual T GetToAs<T>() where T : NSObject => To as T;
        public virtual void SetFrom(NSObject value) => From = value;
        public virtual void SetTo(NSObject value) => To = value;
    }
}
