// Stands in for Xamarin.Mac Foundation.NSHttpCookie, Foundation (macOS base framework).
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
    public class NSHttpCookie : NSObject
    {
    public NSHttpCookie(string name, string value, string path = "/", string domain = null) { Name = name; Value = value; Path = path; Domain = domain; }
    public string Name { get; }
    public string Value { get; }
    public string Path { get; }
    public string Domain { get; }
    public NSHttpCookie(System.Net.Cookie cookie) : this(cookie.Name, cookie.Value, cookie.Path, cookie.Domain) { }
    }
}
