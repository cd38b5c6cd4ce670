// Stand-in for the [TableMapper] attribute of the sqlite-net fork the app was built with (sqlite-net-pcl lacks it).
using System;

namespace SQLite
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableMapperAttribute : Attribute
    {
        public TableMapperAttribute(Type mapperType)
        {
            MapperType = mapperType;
        }

        public Type MapperType { get; }

        public ITableMapper CreateMapper() => (ITableMapper)Activator.CreateInstance(MapperType);
    }
}
