// Stand-in for NullGuard.Fody's attribute (the weaver is not served here): marks a value that may be null.
using System;

namespace NullGuard
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AllowNullAttribute : Attribute
    {
    }
}
