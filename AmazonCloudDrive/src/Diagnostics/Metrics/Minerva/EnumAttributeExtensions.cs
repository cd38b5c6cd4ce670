using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
    /// <summary>
    /// The attributes placed on an enum value (its field), as the metric metadata reads them.
    /// </summary>
    internal static class EnumAttributeExtensions
    {
        public static T GetCustomAttribute<T>(this Enum value) where T : Attribute
        {
            return Field(value)?.GetCustomAttribute<T>();
        }

        public static IEnumerable<T> GetCustomAttributes<T>(this Enum value) where T : Attribute
        {
            return Field(value)?.GetCustomAttributes<T>() ?? Enumerable.Empty<T>();
        }

        private static FieldInfo Field(Enum value)
        {
            return value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
        }
    }
}
