/*
 * Supplies the SQLite column mapping and instance factory for sync records. GetColumns reflects
 * over the public instance properties of the given type and passes each to AddColumn, which builds
 * the column list. CreateInstance ignores the requested type and always returns a new
 * FilesSyncRecord, so this mapper fits only tables of that record.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using JetBrains.Annotations;

using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync.Model;

public class FileRecordMapper : ITableMapper
{
    /// <summary>
    /// Shared reflection setter for every ordinary column; it writes the database value straight to
    /// the property.
    /// </summary>
    private static readonly Action<PropertyInfo, object, object?> _setValue =
        (PropertyInfo prop, object obj, object? val) => { prop.SetValue(obj, val); };

    private static readonly Func<PropertyInfo, object, object> _getValue =
        (PropertyInfo prop, object obj) => prop.GetValue(obj, null);

    public List<TableMapping.Column> GetColumns(Type t, CreateFlags createFlags = CreateFlags.None)
    {
        if (t is null) throw new ArgumentNullException(nameof(t));

        var tableType = GetSchema(t);
        var props = tableType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
        var cols = new List<TableMapping.Column>();
        foreach (var p in props)
        {
            AddColumn(cols, p, createFlags);
        }
        return cols;
    }

    /// <summary>
    /// Casts the object to T and the value to TVal, then hands both to exec, so a column can be
    /// written through a record method rather than a property setter; an object of another type
    /// throws.
    /// </summary>
    public static void SetPropertyValue<T, TVal>(object obj, [CanBeNull] object value, Action<T, TVal> exec) where T : class
    {
        if (obj is null) throw new ArgumentNullException(nameof(obj));
        if (exec is null) throw new ArgumentNullException(nameof(exec));

        if (obj is not T typedObj)
        {
            throw new Exception($"The expected type is {typeof(T).Name}, but it was {obj.GetType().Name}.");
        }
        var valType = typeof(TVal);

        // Non-nullable value types cannot hold a null database value, so null is rejected before
        // the cast: TVal int with null throws, while int? or string lets null through.
        if (valType.IsValueType && (valType.IsGenericType == false || valType.GetGenericTypeDefinition() != typeof(Nullable<>)))
        {
            if (value is null) throw new ArgumentNullException($"Type {valType.Name} cannot be null");
        }

        var typedVal = (TVal)value!;
        exec(typedObj, typedVal);
    }

    protected virtual bool AddColumn(List<TableMapping.Column> cols, PropertyInfo p, CreateFlags createFlags)
    {
        switch (p.Name)
        {
            case nameof(FilesSyncRecord.LocalPath):
                {
                    // Loading LocalPath calls SetLocalPathFromDatabase on the record instead of
                    // the property setter; LocalName and LocalParentPath below follow the same
                    // pattern with their own methods.
                    Action<PropertyInfo, object, object?> action = (PropertyInfo prop, object obj, object? val) =>
                    {
                        SetPropertyValue<FilesSyncRecord, string>(obj, val, static (x, v) => x.SetLocalPathFromDatabase(v));
                    };
                    cols.Add(new MappedColumn(p, action, _getValue, createFlags));
                }
                break;
            case nameof(FilesSyncRecord.LocalName):
                {
                    Action<PropertyInfo, object, object?> action = (PropertyInfo prop, object obj, object? val) =>
                    {
                        SetPropertyValue<FilesSyncRecord, string>(obj, val, static (x, v) => x.SetLocalNameFromDatabase(v));
                    };
                    cols.Add(new MappedColumn(p, action, _getValue, createFlags));
                }
                break;
            case nameof(FilesSyncRecord.LocalParentPath):
                {
                    Action<PropertyInfo, object, object?> action = (PropertyInfo prop, object obj, object? val) =>
                    {
                        SetPropertyValue<FilesSyncRecord, string>(obj, val, static (x, v) => x.SetLocalParentPathFromDatabase(v));
                    };
                    cols.Add(new MappedColumn(p, action, _getValue, createFlags));
                }
                break;
            default:
                {
                    // Properties marked [Ignore] and properties without a setter get no column.
                    var ignore = p.GetCustomAttributes(typeof(IgnoreAttribute), true).Length > 0;
                    if (p.CanWrite && !ignore)
                    {
                        cols.Add(new MappedColumn(p, _setValue, _getValue, createFlags));
                    }
                }
                break;
        }
        return true;
    }

    public object CreateInstance(Type t)
    {
        if (t is null) throw new ArgumentNullException(nameof(t));

        return new FilesSyncRecord();
    }

    public Type GetSchema(Type t)
    {
        if (t is null) throw new ArgumentNullException(nameof(t));

        // The schema type is the requested type itself, so GetColumns reflects over t directly.
        return t;
    }
}
