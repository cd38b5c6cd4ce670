// Stands in for Xamarin.Mac Foundation.RegisterAttribute, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute() { }
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, bool isWrapper) { Name = name; IsWrapper = isWrapper; }
        public string Name { get; set; }
        public bool IsWrapper { get; set; }
    }
}
