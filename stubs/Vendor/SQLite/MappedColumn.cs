// Stand-in for the 4-argument TableMapping.Column(prop, setFunc, getFunc, flags) of the sqlite-net fork the app was built with:
// sqlite-net-pcl's Column takes no accessors, so this column is built on a MappedProperty that runs them; sqlite-net-pcl
// takes the rest (name, type, keys, indices) from the property's attributes.
using System;
using System.Reflection;

namespace SQLite
{
    public class MappedColumn : TableMapping.Column
    {
        public MappedColumn(PropertyInfo property, Action<PropertyInfo, object, object> setFunc, Func<PropertyInfo, object, object> getFunc, CreateFlags createFlags = CreateFlags.None)
            : this(new MappedProperty(property, setFunc, getFunc), createFlags)
        {
        }

        private MappedColumn(MappedProperty property, CreateFlags createFlags)
            : base(property, createFlags)
        {
            Property = property;
            property.ColumnBuilt = true;
        }

        internal MappedProperty Property { get; }
    }
}
