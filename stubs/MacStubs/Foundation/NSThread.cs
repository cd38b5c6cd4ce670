// Stands in for Xamarin.Mac Foundation.NSThread, Foundation (macOS base framework).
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
    public class NSThread : NSObject
    {
    static readonly ThreadLocal<NSThread> CurrentThread = new ThreadLocal<NSThread>(() => new NSThread(Thread.CurrentThread));
    static NSThread _main;
    readonly Thread _thread;
    NSThread(Thread thread) { _thread = thread; }
    public static bool IsMain => MainThreadQueue.IsMainThread;
    public bool IsMainThread => _thread == Thread.CurrentThread ? MainThreadQueue.IsMainThread : _main == this;
    public static NSThread Current => CurrentThread.Value;
    public static NSThread MainThread => _main ?? (MainThreadQueue.IsMainThread ? _main = Current : null);
    public string Name { get => _thread.Name; set { } }
    public static void SleepFor(double seconds) => Thread.Sleep(TimeSpan.FromSeconds(seconds));
    
    }
}
