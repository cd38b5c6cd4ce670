// Stand-in for the [TableMapper] lookup of the sqlite-net fork the app was built with: sqlite-net-pcl maps every type by its own
// properties, so the mappings of the [TableMapper] types (and the types that inherit the attribute) are built from their mappers
// and put in sqlite-net-pcl's mapping cache, which every connection shares. sqlite-net-pcl does the rest.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SQLite
{
    public static class TableMappers
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>Puts the mapping of every [TableMapper] type of the assembly in sqlite-net-pcl's cache.</summary>
        public static void Register(Assembly assembly)
        {
            var mappings = (Dictionary<string, TableMapping>)typeof(SQLiteConnection).GetField("_mappings", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            foreach (var type in assembly.GetTypes())
            {
                var attribute = type.GetCustomAttribute<TableMapperAttribute>(true);
                var mapping = attribute != null ? Build(type, attribute.CreateMapper()) : type.IsValueType && !type.IsEnum ? BuildStruct(type) : null;
                if (mapping == null)
                    continue;

                lock (mappings)
                    mappings[type.FullName] = mapping;
            }
        }

        /// <summary>
        /// A struct's own mapping, its columns set through the property: sqlite-net-pcl's fast setters can't bind a struct's set
        /// method (the query rows the app reads into structs, e.g. the transfer stats).
        /// </summary>
        private static TableMapping BuildStruct(Type type)
        {
            var mapping = new TableMapping(type);
            if (mapping.Columns.Length == 0)
                return null;

            var columns = mapping.Columns.Select(c => (TableMapping.Column)new MappedColumn(type.GetProperty(c.PropertyName), (p, o, v) => p.SetValue(o, v), (p, o) => p.GetValue(o))).ToArray();
            typeof(TableMapping).GetProperty(nameof(TableMapping.Columns)).SetValue(mapping, columns);
            typeof(TableMapping).GetField("_insertColumns", Private).SetValue(mapping, columns.Where(c => !c.IsAutoInc).ToArray());
            typeof(TableMapping).GetField("_insertOrReplaceColumns", Private).SetValue(mapping, columns);
            return mapping;
        }

        /// <summary>
        /// The schema type's mapping (table name, primary-key query) with the mapper's columns, for objects of the given type.
        /// </summary>
        private static TableMapping Build(Type type, ITableMapper mapper)
        {
            var mapping = new TableMapping(mapper.GetSchema(type));
            var columns = mapper.GetColumns(type).ToArray();
            foreach (var column in columns.OfType<MappedColumn>())
                column.Property.CreateInstance = mapper.CreateInstance;

            var autoPk = columns.FirstOrDefault(c => c.IsAutoInc && c.IsPK);
            typeof(TableMapping).GetProperty(nameof(TableMapping.MappedType)).SetValue(mapping, type);
            typeof(TableMapping).GetProperty(nameof(TableMapping.Columns)).SetValue(mapping, columns);
            typeof(TableMapping).GetProperty(nameof(TableMapping.PK)).SetValue(mapping, columns.FirstOrDefault(c => c.IsPK));
            typeof(TableMapping).GetProperty(nameof(TableMapping.HasAutoIncPK)).SetValue(mapping, autoPk != null);
            typeof(TableMapping).GetField("_autoPk", Private).SetValue(mapping, autoPk);
            typeof(TableMapping).GetField("_insertColumns", Private).SetValue(mapping, columns.Where(c => !c.IsAutoInc).ToArray());
            typeof(TableMapping).GetField("_insertOrReplaceColumns", Private).SetValue(mapping, columns);
            return mapping;
        }
    }
}
