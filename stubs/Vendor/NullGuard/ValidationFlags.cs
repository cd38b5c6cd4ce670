// Stand-in for NullGuard.Fody's flags (the weaver is not served here).
using System;

namespace NullGuard
{
    [Flags]
    public enum ValidationFlags
    {
        None = 0,
        Properties = 1,
        Arguments = 2,
        OutValues = 4,
        ReturnValues = 8,
        NonPublic = 16,
        AllPublicArguments = Properties | Arguments,
        AllPublic = Properties | Arguments | OutValues | ReturnValues,
    }
}
