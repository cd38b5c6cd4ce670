// Stand-in for NullGuard.Fody's attribute (the weaver is not served here): sets which members a weaver would guard.
using System;

namespace NullGuard
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class NullGuardAttribute : Attribute
    {
        public NullGuardAttribute(ValidationFlags flags)
        {
            Flags = flags;
        }

        public ValidationFlags Flags { get; }
    }
}
