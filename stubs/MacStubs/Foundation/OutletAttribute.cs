// Stands in for Xamarin.Mac Foundation.OutletAttribute, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class OutletAttribute : Attribute
    {
        public OutletAttribute() { }
        public OutletAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }
}
