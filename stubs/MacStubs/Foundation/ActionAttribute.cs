// Stands in for Xamarin.Mac Foundation.ActionAttribute, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute() { }
        public ActionAttribute(string selector) : base(selector) { }
    }
}
