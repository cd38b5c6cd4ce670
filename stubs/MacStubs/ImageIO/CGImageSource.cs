// Stands in for Xamarin.Mac ImageIO.CGImageSource, ImageIO (macOS image files): reads the size of PNG, JPEG and GIF files from their headers; no pixels.
using System;
using System.Linq;
using System.IO;
using Foundation;
using CoreGraphics;

namespace ImageIO
{
    public class CGImageSource : IDisposable
    {
        readonly string _path;
        CGImageSource(string path) { _path = path; }
        public static CGImageSource FromUrl(NSUrl url) => url?.Path != null && File.Exists(url.Path) ? new CGImageSource(url.Path) : null;
        public nint ImageCount => 1;
        public string TypeIdentifier => MobileCoreServices.UTType.CreatePreferredIdentifier(MobileCoreServices.UTType.TagClassFilenameExtension, Path.GetExtension(_path).TrimStart('.'), null);
        public CGImage CreateImage(int index, CGImageOptions options) => new CGImage(Size().Width, Size().Height);
        /// <summary>A thumbnail of the image's size scaled down to MaxPixelSize.</summary>
        public CGImage CreateThumbnail(int imageIndex, CGImageThumbnailOptions options)
        {
            var (w, h) = Size();
            var max = options?.MaxPixelSize ?? Math.Max(w, h);
            var scale = Math.Max(w, h) > max && max > 0 ? (double)max / Math.Max(w, h) : 1;
            return new CGImage(Math.Max(1, (int)(w * scale)), Math.Max(1, (int)(h * scale)));
        }
        (int Width, int Height) Size()
        {
            try
            {
                using var s = File.OpenRead(_path);
                var b = new byte[30];
                var n = s.Read(b, 0, b.Length);
                if (n >= 24 && b[0] == 0x89 && b[1] == 'P') return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
                if (n >= 10 && b[0] == 'G' && b[1] == 'I') return (b[6] | (b[7] << 8), b[8] | (b[9] << 8));
                if (n >= 2 && b[0] == 0xFF && b[1] == 0xD8)
                {
                    s.Position = 2;
                    while (true)
                    {
                        int m1 = s.ReadByte(), m2 = s.ReadByte();
                        if (m1 != 0xFF || m2 < 0) break;
                        int len = (s.ReadByte() << 8) | s.ReadByte();
                        if (m2 >= 0xC0 && m2 <= 0xCF && m2 != 0xC4 && m2 != 0xC8 && m2 != 0xCC) { s.ReadByte(); int h = (s.ReadByte() << 8) | s.ReadByte(); int w = (s.ReadByte() << 8) | s.ReadByte(); return (w, h); }
                        s.Position += len - 2;
                    }
                }
            }
            catch (IOException) { }
            return (256, 256);
        }
        public void Dispose() { }
    }
}
