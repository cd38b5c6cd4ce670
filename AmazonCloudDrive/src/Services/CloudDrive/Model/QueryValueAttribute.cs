/*
 * Attaches a string name to a field or property, allowing one per member. A null name throws, and
 * StringName is read-only after construction.
 */
using System;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class QueryValueAttribute : Attribute
    {
        public QueryValueAttribute(string stringName)
        {
            if (stringName == null) throw new ArgumentNullException(nameof(stringName));

            StringName = stringName;
        }

        public string StringName { get; }
    }
}
