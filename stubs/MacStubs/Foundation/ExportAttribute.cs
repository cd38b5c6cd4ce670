// Stands in for Xamarin.Mac Foundation.ExportAttribute, Foundation (macOS base framework).
using System;
using ObjCRuntime;

namespace Foundation
{
    public class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string selector) { Selector = selector; }
        public ExportAttribute(string selector, ArgumentSemantic semantic) { Selector = selector; ArgumentSemantic = semantic; }
        public string Selector { get; set; }
        public ArgumentSemantic ArgumentSemantic { get; set; }
    }
}
