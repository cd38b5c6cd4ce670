// Stand-in for the table-mapper hook of the sqlite-net fork the app was built with (sqlite-net-pcl lacks it).
using System;
using System.Collections.Generic;

namespace SQLite
{
    /// <summary>
    /// Maps a stored type onto its table: the schema type whose properties are the columns, the columns
    /// with their value accessors, and the object a row is read into.
    /// </summary>
    public interface ITableMapper
    {
        object CreateInstance(Type t);

        List<TableMapping.Column> GetColumns(Type t, CreateFlags createFlags = CreateFlags.None);

        Type GetSchema(Type t);
    }
}
