// Stands in for Xamarin.Mac AppKit.NSComboBoxDataSource, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSComboBoxDataSource : NSObject, INSComboBoxDataSource
    {
        public NSComboBoxDataSource() { }
        public virtual nint ItemCount(NSComboBox comboBox) => 0;
        public virtual NSObject ObjectValueForItem(NSComboBox comboBox, nint index) => null;
        public virtual nint IndexOfItem(NSComboBox comboBox, string value) => -1;
        public virtual string CompletedString(NSComboBox comboBox, string uncompletedString) => null;
    }
}
