// Stands in for Xamarin.Mac Foundation.NSHttpCookieStorage, Foundation (macOS base framework): an in-memory cookie jar.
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
    public class NSHttpCookieStorage : NSObject
    {
    readonly List<NSHttpCookie> _cookies = new List<NSHttpCookie>();
    public static NSHttpCookieStorage SharedStorage { get; } = new NSHttpCookieStorage();
    public NSHttpCookie[] Cookies { get { lock (_cookies) return _cookies.ToArray(); } }
    public NSHttpCookie[] CookiesForUrl(NSUrl url) => Cookies.Where(c => c.Domain == null || (url?.Host ?? "").EndsWith(c.Domain.TrimStart('.'))).ToArray();
    public void SetCookie(NSHttpCookie cookie) { lock (_cookies) { _cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path); _cookies.Add(cookie); } }
    public void DeleteCookie(NSHttpCookie cookie) { lock (_cookies) _cookies.Remove(cookie); }
    }
}
