// Stands in for Xamarin.Mac CoreData.NSFetchRequest, CoreData (macOS object store).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;
using CoreFoundation;
using CoreAnimation;
using WebKit;
using CoreImage;
using ImageIO;
using MediaLibrary;
using AVFoundation;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace CoreData
{
    public class NSFetchRequest : NSObject
    {
    public NSFetchRequest() { }
    public NSFetchRequest(string entityName) { EntityName = entityName; }
    public virtual string EntityName { get; set; }
    public virtual NSPredicate Predicate { get; set; }
    public virtual NSSortDescriptor[] SortDescriptors { get; set; }
    public virtual bool ReturnsObjectsAsFaults { get; set; } = true;
    public virtual nuint FetchBatchSize { get; set; }
    public virtual nuint FetchLimit { get; set; }
    public virtual NSEntityDescription Entity { get; set; }
    }
}
