// Stands in for Xamarin.Mac Foundation.AEEventID, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public enum AEEventID : uint
    {
        OpenApplication = 1868656752,
        ReopenApplication = 1918988400,
        OpenDocuments = 1868853091,
        QuitApplication = 1903520116,
        GetUrl = 1196773964,
    }
}
