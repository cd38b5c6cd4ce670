// Stands in for Xamarin.Mac Foundation.NSSet, Foundation (macOS base framework).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
using AppKit;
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

namespace Foundation
{
    public class NSSet : NSObject, IEnumerable<NSObject>
    {
    readonly HashSet<NSObject> _items;
    public NSSet(params NSObject[] objs) { _items = new HashSet<NSObject>(objs); }
    public nuint Count => (nuint)_items.Count;
    public bool Contains(NSObject obj) => _items.Contains(obj);
    public NSObject AnyObject => _items.FirstOrDefault();
    public T[] ToArray<T>() where T : NSObject => _items.OfType<T>().ToArray();
    public IEnumerator<NSObject> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
