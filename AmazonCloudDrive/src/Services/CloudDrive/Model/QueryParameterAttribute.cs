/*
 * Marks a property with a query parameter name, allowing one per property. A null name throws, yet
 * PropertyName stays settable after construction.
 */
using System;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class QueryParameterAttribute : Attribute
    {
        public QueryParameterAttribute(string propertyName)
        {
            if (propertyName == null) throw new ArgumentNullException(nameof(propertyName));
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }
    }
}
