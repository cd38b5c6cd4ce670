// Stand-in for the 4-argument TableMapping.Column(prop, setFunc, getFunc, flags) of the sqlite-net fork the app was built with:
// sqlite-net-pcl's Column takes no accessors, so this column keeps them and hands the rest (name, type, keys, indices) to sqlite-net-pcl.
using System;
using System.Reflection;

namespace SQLite
{
    public class MappedColumn : TableMapping.Column
    {
        private readonly PropertyInfo _property;
        private readonly Action<PropertyInfo, object, object> _setFunc;
        private readonly Func<PropertyInfo, object, object> _getFunc;

        public MappedColumn(PropertyInfo property, Action<PropertyInfo, object, object> setFunc, Func<PropertyInfo, object, object> getFunc, CreateFlags createFlags = CreateFlags.None)
            : base(property, createFlags)
        {
            _property = property;
            _setFunc = setFunc;
            _getFunc = getFunc;
        }

        public new void SetValue(object obj, object val) => _setFunc(_property, obj, val);

        public new object GetValue(object obj) => _getFunc(_property, obj);
    }
}
