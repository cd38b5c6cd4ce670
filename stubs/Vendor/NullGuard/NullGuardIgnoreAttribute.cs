// Stand-in for NullGuard.Fody's attribute (the weaver is not served here): leaves a member out of null checks.
using System;

namespace NullGuard
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Class)]
    public sealed class NullGuardIgnoreAttribute : Attribute
    {
    }
}
