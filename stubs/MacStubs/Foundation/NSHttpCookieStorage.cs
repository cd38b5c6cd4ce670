// Stands in for Xamarin.Mac Foundation.NSHttpCookieStorage, Foundation (macOS base framework): an in-memory cookie jar.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Foundation
{
    public class NSHttpCookieStorage : NSObject
    {
        readonly List<NSHttpCookie> _cookies = new List<NSHttpCookie>();
        public static NSHttpCookieStorage SharedStorage { get; } = new NSHttpCookieStorage();
        public NSHttpCookie[] Cookies { get { lock (_cookies) return _cookies.ToArray(); } }
        public NSHttpCookie[] CookiesForUrl(NSUrl url) => Cookies.Where(c => c.Domain == null || (url?.Host ?? "").EndsWith(c.Domain.TrimStart('.'))).ToArray();
        public void SetCookie(NSHttpCookie cookie) { lock (_cookies) { _cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path); _cookies.Add(cookie); } }
        public void DeleteCookie(NSHttpCookie cookie) { lock (_cookies) _cookies.Remove(cookie); }
    }
}
