// Stand-in for the [Default] column attribute of the sqlite-net fork the app was built with (sqlite-net-pcl lacks it).
using System;

namespace SQLite
{
    /// <summary>The value a column takes when a row is written without it.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultAttribute : Attribute
    {
        public DefaultAttribute(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
