// Stands in for AppKit's text measuring: an estimate from the font size (no glyphs are laid out).
using System;
using System.Linq;
using CoreGraphics;

namespace AppKit
{
    internal static class NSStringDrawing
    {
        /// <summary>Each character is taken as 0.55 of the point size wide, a line as 1.2 of it high.</summary>
        public static CGSize Measure(string text, NSFont font)
        {
            var size = (double)(font?.PointSize ?? 13);
            var lines = (text ?? "").Split('\n');
            return new CGSize(Math.Ceiling(lines.Max(l => l.Length) * size * 0.55), Math.Ceiling(lines.Length * size * 1.2));
        }
    }
}
