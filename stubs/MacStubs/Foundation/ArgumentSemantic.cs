// Stands in for Xamarin.Mac Foundation.ArgumentSemantic, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public enum ArgumentSemantic
    {
        None = -1,
        Assign = 0,
        Copy = 3,
        Retain = 1,
        Weak = 5,
        Strong = 1,
    }
}
