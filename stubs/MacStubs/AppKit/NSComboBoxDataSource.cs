// Stands in for Xamarin.Mac AppKit.NSComboBoxDataSource, AppKit (macOS UI framework).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;
using CoreGraphics;
using CoreFoundation;
using CoreAnimation;
using WebKit;
using CoreImage;
using ImageIO;
using CoreData;
using MediaLibrary;
using AVFoundation;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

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
