// Stands in for the property-list parser of Foundation: reads .strings and XML plist files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Foundation
{
    internal static class PropertyListReader
    {
        public static IEnumerable<KeyValuePair<NSObject, NSObject>> Read(string path)
        {
            var text = File.ReadAllText(path);
            // Foundation also reads binary property lists. This stub does not recognize them: it
            // treats any text that does not start with '<' as a .strings file.
            if (text.TrimStart().StartsWith("<")) return ((NSDictionary)ReadXml(System.Xml.Linq.XDocument.Parse(text).Root.Elements().First()));
            return ReadStrings(text);
        }

        static NSObject ReadXml(System.Xml.Linq.XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "dict":
                    var d = new NSMutableDictionary();
                    var items = e.Elements().ToList();
                    for (var i = 0; i + 1 < items.Count; i += 2) d[new NSString(items[i].Value)] = ReadXml(items[i + 1]);
                    return d;
                case "array": return NSArray.FromNSObjects(e.Elements().Select(ReadXml).ToArray());
                case "integer": return NSNumber.FromInt64(long.Parse(e.Value, System.Globalization.CultureInfo.InvariantCulture));
                case "real": return NSNumber.FromDouble(double.Parse(e.Value, System.Globalization.CultureInfo.InvariantCulture));
                case "true": return NSNumber.FromBoolean(true);
                case "false": return NSNumber.FromBoolean(false);
                case "date": return (NSDate)DateTime.Parse(e.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
                case "data": return NSData.FromArray(Convert.FromBase64String(e.Value.Trim()));
                default: return new NSString(e.Value);
            }
        }

        /// <summary>Reads "key" = "value"; lines, skipping comments; \n, \t, \" and \\ are unescaped.</summary>
        static IEnumerable<KeyValuePair<NSObject, NSObject>> ReadStrings(string text)
        {
            text = System.Text.RegularExpressions.Regex.Replace(text, @"/\*.*?\*/", "", System.Text.RegularExpressions.RegexOptions.Singleline);
            var result = new List<KeyValuePair<NSObject, NSObject>>();
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(text, @"""((?:[^""\\]|\\.)*)""\s*=\s*""((?:[^""\\]|\\.)*)""\s*;"))
                result.Add(new KeyValuePair<NSObject, NSObject>(new NSString(Unescape(m.Groups[1].Value)), new NSString(Unescape(m.Groups[2].Value))));
            return result;
        }

        /// <summary>
        /// Any other escaped character is kept as itself. A \U escape followed by hex digits, which
        /// Foundation decodes, stays as its letters here.
        /// </summary>
        static string Unescape(string s) => System.Text.RegularExpressions.Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value switch { "n" => "\n", "t" => "\t", "r" => "\r", var c => c });
    }
}
