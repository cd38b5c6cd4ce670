// Stands in for Xamarin.Mac CoreText.CTFont, CoreText (macOS text): the app names the CoreText namespace without using a member of it; a font name and size.
using System;

namespace CoreText
{
    public class CTFont
    {
        public CTFont(string name, nfloat size) { Name = name; Size = size; }
        public string Name { get; }
        public nfloat Size { get; }


    }
}
