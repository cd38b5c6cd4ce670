// Stands in for Xamarin.Mac Foundation.NSSearchPath, Foundation (macOS base framework): the macOS home-folder layout, under this machine's home folder.
using System;
using System.IO;

namespace Foundation
{
    public static class NSSearchPath
    {
        /// <summary>
        /// The domain mask is ignored, and every path is in the user domain under the home folder;
        /// Foundation gives one path per domain in the mask, such as /Library for Local.
        /// </summary>
        public static string[] GetDirectories(NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde = true)
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string sub;
            switch (directory)
            {
                case NSSearchPathDirectory.ApplicationDirectory: sub = "Applications"; break;
                case NSSearchPathDirectory.LibraryDirectory: sub = "Library"; break;
                case NSSearchPathDirectory.UserDirectory: return new[] { System.IO.Path.GetDirectoryName(home) };
                case NSSearchPathDirectory.DocumentDirectory: sub = "Documents"; break;
                case NSSearchPathDirectory.DesktopDirectory: sub = "Desktop"; break;
                case NSSearchPathDirectory.CachesDirectory: sub = "Library/Caches"; break;
                case NSSearchPathDirectory.ApplicationSupportDirectory: sub = "Library/Application Support"; break;
                case NSSearchPathDirectory.DownloadsDirectory: sub = "Downloads"; break;
                case NSSearchPathDirectory.MoviesDirectory: sub = "Movies"; break;
                case NSSearchPathDirectory.MusicDirectory: sub = "Music"; break;
                case NSSearchPathDirectory.PicturesDirectory: sub = "Pictures"; break;
                case NSSearchPathDirectory.SharedPublicDirectory: sub = "Public"; break;
                default: return new string[0];
            }
            return new[] { expandTilde ? System.IO.Path.Combine(home, sub) : "~/" + sub };
        }
    }
}
