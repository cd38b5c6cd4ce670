// Stands in for Xamarin.Mac Foundation.NSHttpCookie, Foundation (macOS base framework).
using System;
using System.IO;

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
