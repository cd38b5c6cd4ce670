// Stands in for Xamarin.Mac AppKit.NSLayoutDimension, AppKit (macOS UI framework).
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
    public class NSLayoutDimension : NSLayoutAnchor<NSLayoutDimension>
    {
    internal NSLayoutDimension(NSView view, NSLayoutAttribute attribute) : base(view, attribute) { }
    public NSLayoutConstraint ConstraintEqualToConstant(nfloat constant) => NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.Equal, 1, constant);
    public NSLayoutConstraint ConstraintEqualTo(nfloat constant) => ConstraintEqualToConstant(constant);
    public NSLayoutConstraint ConstraintGreaterThanOrEqualTo(nfloat constant) => NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.GreaterThanOrEqual, 1, constant);
    public NSLayoutConstraint ConstraintLessThanOrEqualTo(nfloat constant) => NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.LessThanOrEqual, 1, constant);
    public NSLayoutConstraint ConstraintEqualTo(NSLayoutDimension anchor, nfloat multiplier, nfloat constant) => NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.Equal, anchor.View, anchor.Attribute, multiplier, constant);
    }
}
