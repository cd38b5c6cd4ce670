// Stands in for Xamarin.Mac AppKit.NSTextView, AppKit (macOS UI framework): keeps its text storage.
using System;
using System.Linq;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSTextView : NSText
    {
        public NSTextView() { TextStorage = new NSTextStorage(this); }
        public NSTextView(CGRect frameRect) : base(frameRect) { TextStorage = new NSTextStorage(this); }
        public NSTextView(NSCoder coder) { TextStorage = new NSTextStorage(this); }
        protected internal NSTextView(NativeHandle handle) : base(handle) { TextStorage = new NSTextStorage(this); }
        public virtual NSTextStorage TextStorage { get; }
        public override string Value { get => TextStorage?.Value ?? ""; set { if (TextStorage != null) TextStorage.Value = value ?? ""; } }
        public virtual NSTextContainer TextContainer { get; set; } = new NSTextContainer();
        public virtual CGSize TextContainerInset { get; set; }
        public virtual NSDictionary LinkTextAttributes { get; set; }
        public virtual NSDictionary TypingAttributes { get; set; }
        public virtual bool AutomaticLinkDetectionEnabled { get; set; }
        public virtual bool DisplaysLinkToolTips { get; set; }
        public virtual bool IsAutomaticLinkDetectionEnabled { get; set; }
        public virtual NSObject Delegate { get; set; }
        public virtual void InsertText(NSObject insertString) => TextStorage.Append(new NSAttributedString(insertString?.ToString()));
        public virtual bool ShouldChangeTextInRanges(NSValue[] affectedRanges, string[] replacementStrings) => Editable;
        public virtual NSTextViewLink LinkClicked { get; set; }
        /// <summary>What a click on a link does: asks LinkClicked.</summary>
        public virtual bool ClickOnLink(NSObject link, nuint charIndex) => LinkClicked?.Invoke(this, link, charIndex) ?? false;
    }
}
