// Part of the stand-in for the table mappers of the sqlite-net fork the app was built with: the property a MappedColumn
// stands on. sqlite-net-pcl reads and writes a column through its PropertyInfo, so this one answers as the schema property
// (name, type, attributes) and hands values to the mapper's accessors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SQLite
{
    internal sealed class MappedProperty : PropertyInfo
    {
        // The objects the app gave sqlite-net to write (their values were read first); any other object a column sets was
        // just made by sqlite-net for a row it reads.
        private static readonly ConditionalWeakTable<object, object> Known = new ConditionalWeakTable<object, object>();

        private readonly PropertyInfo _property;
        private readonly Action<PropertyInfo, object, object> _setFunc;
        private readonly Func<PropertyInfo, object, object> _getFunc;

        public MappedProperty(PropertyInfo property, Action<PropertyInfo, object, object> setFunc, Func<PropertyInfo, object, object> getFunc)
        {
            _property = property;
            _setFunc = setFunc;
            _getFunc = getFunc;
        }

        /// <summary>
        /// Set once the column is built. From then on the type answers object, which sqlite-net-pcl has no fast setter for,
        /// so that it sets every value read through SetValue (a fast setter binds the property's own set method and would
        /// skip the mapper).
        /// </summary>
        internal bool ColumnBuilt { get; set; }

        /// <summary>The mapper's CreateInstance: a row sqlite-net reads starts as the object it makes.</summary>
        internal Func<Type, object> CreateInstance { get; set; }

        public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            Known.AddOrUpdate(obj, null);
            return _getFunc(_property, obj);
        }

        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            // sqlite-net-pcl makes a row's object with its parameterless constructor: before its first value, it takes the
            // fields of the object the mapper makes.
            if (!Known.TryGetValue(obj, out _))
            {
                Known.AddOrUpdate(obj, null);
                var instance = CreateInstance?.Invoke(obj.GetType());
                if (instance?.GetType() == obj.GetType())
                    for (var type = obj.GetType(); type != null; type = type.BaseType)
                        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            field.SetValue(obj, field.GetValue(instance));
            }

            // As sqlite-net-pcl's own setters do, a NULL column leaves the member as the new object has it.
            if (value != null)
                _setFunc(_property, obj, value);
        }

        public override Type PropertyType => ColumnBuilt ? typeof(object) : _property.PropertyType;
        public override string Name => _property.Name;
        public override Type DeclaringType => _property.DeclaringType;
        public override Type ReflectedType => _property.ReflectedType;
        public override PropertyAttributes Attributes => _property.Attributes;
        public override bool CanRead => true;
        public override bool CanWrite => true;
        public override IEnumerable<CustomAttributeData> CustomAttributes => _property.CustomAttributes;
        public override object[] GetCustomAttributes(bool inherit) => _property.GetCustomAttributes(inherit);
        public override object[] GetCustomAttributes(Type attributeType, bool inherit) => _property.GetCustomAttributes(attributeType, inherit);
        public override bool IsDefined(Type attributeType, bool inherit) => _property.IsDefined(attributeType, inherit);
        public override MethodInfo[] GetAccessors(bool nonPublic) => _property.GetAccessors(nonPublic);
        public override MethodInfo GetGetMethod(bool nonPublic) => _property.GetGetMethod(nonPublic);
        public override MethodInfo GetSetMethod(bool nonPublic) => _property.GetSetMethod(nonPublic);
        public override ParameterInfo[] GetIndexParameters() => _property.GetIndexParameters();
    }
}
