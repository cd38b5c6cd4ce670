/*
 * Maps Node objects to and from the flat nodes table in SQLite. GetColumns takes the record type
 * from GetSchema, walks its writable, non-ignored properties and hands each one to AddColumn,
 * which builds a getter and setter pair for it. Named cases flatten nested content, client, asset
 * and settings values, or store lists as JSON text. Every other column is copied through the
 * same-named property of the object type from GetObjectProperties. CreateInstance supplies the
 * object that loaded rows fill, with its nested objects already created so the setters can reach
 * them.
 */
using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Newtonsoft.Json;
using SQLite;

namespace Amazon.CloudDrive.Database.CloudDrive;

public class NodeRecordMapper : ITableMapper
{
    public const string ImageType = "image/";
    public const string VideoType = "video/";
    /// <summary>
    /// Serializes a value to JSON text for a text column, and returns null for null rather than the
    /// JSON text null. Example: a Parents list holding a and b becomes ["a","b"].
    /// </summary>
    private string ResolveToJson(object val)
    {
        if(val is not null)
            return JsonConvert.SerializeObject(val);
        else
            return null;
    }

    /// <summary>
    /// Builds a Lazy that parses the stored JSON text only when its Value is first read, so a row
    /// loads without parsing its lists, and bad JSON fails at that first read rather than during
    /// the load. A non-string value throws at once; null gives a Lazy whose Value is default(T),
    /// which is null for the list types used here.
    /// </summary>
    private Lazy<T> ResolveFromJson<T>(object val)
    {
        if (val is not null && val is not string)
            throw new ArgumentException($"val is of type {val.GetType().Name} and it must be a String");

        if(val is not null)
            return new Lazy<T>(() => JsonConvert.DeserializeObject<T>((string)val));
        else
            return new Lazy<T>(()=> default(T));
    }

    /// <summary>
    /// Casts obj to T and runs exec on it to read one column value. Null arguments throw
    /// ArgumentNullException, and an object of another type throws a plain Exception naming both
    /// types.
    /// </summary>
    [CanBeNull]
    public static object GetPropertyValue<T>(object obj, Func<T, object> exec) where T : class
    {
        if(obj is null) throw new ArgumentNullException(nameof(obj), "[NullGuard] obj is null.");
        if(exec is null) throw new ArgumentNullException(nameof(exec), "[NullGuard] exec is null.");

        if(obj is not T typedObj)
            throw new Exception($"The expected type is {typeof(T).Name}, but it was {obj.GetType().Name}.");

        return exec(typedObj);
    }

    /// <summary>
    /// Casts obj to T and value to TVal, then runs exec to write one loaded column value into the
    /// object.
    /// </summary>
    public static void SetPropertyValue<T, TVal>(object obj, [CanBeNull] object value, Action<T, TVal> exec) where T : class
    {
        if(obj is null) throw new ArgumentNullException(nameof(obj), "[NullGuard] obj is null.");
        if(exec is null) throw new ArgumentNullException(nameof(exec), "[NullGuard] exec is null.");

        if(obj is not T typedObj)
            throw new Exception($"The expected type is {typeof(T).Name}, but it was {obj.GetType().Name}.");

        var t = typeof(TVal);

        // Null is allowed for reference types and Nullable<T>, but for any other value type it
        // throws before the cast. A NULL read for an int column therefore fails here rather than
        // at the unboxing cast below.
        if(t.IsValueType)
        {
            if (!t.IsGenericType || t.GetGenericTypeDefinition() != typeof(Nullable<>))
            {
                if(value == null) throw new ArgumentNullException($"Type {t.Name} cannot be null");
            }
        }

        // Unboxing needs the exact type, so a boxed long given for an int TVal throws
        // InvalidCastException here.
        var typedValue = (TVal) value;

        exec(typedObj, typedValue);
    }

    /// <summary>
    /// Public instance properties of Node, read once when the class is first used; the fallback in
    /// AddColumn matches record properties against these by name.
    /// </summary>
    private static readonly PropertyInfo[] ObjProps = typeof(Node).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);

    /// <summary>
    /// Subclasses return the properties of their own object type, so the same-name fallback finds
    /// the members they add.
    /// </summary>
    protected virtual PropertyInfo[] GetObjectProperties() => ObjProps;

    /// <summary>
    /// Returns false when there is no case for the property and no same-named object property;
    /// GetColumns turns that into NotSupportedException.
    /// </summary>
    protected virtual bool AddColumn(List<TableMapping.Column> cols, PropertyInfo p, CreateFlags createFlags)
    {
        Action<PropertyInfo, object, object>  setFunc = null;
        Func<PropertyInfo, object, object> getFunc = null;

        switch(p.Name)
        {
            // The three list columns are stored as JSON text. Reading a row for saving serializes
            // the list. Loading assigns a Lazy over the stored text to the Lazy-backed property,
            // and the raw val rather than the cast v goes to ResolveFromJson.
            case nameof(NodeRecord.Parents):
                setFunc = (PropertyInfo prop, object obj, object val) => SetPropertyValue(obj, val, (Node x, string v) => x.LazyParents = ResolveFromJson<List<string>>(val));
                getFunc = (PropertyInfo prop, object obj) => ResolveToJson(GetPropertyValue(obj, (Node x) => x.Parents));
                break;
            case nameof(NodeRecord.Labels):
                setFunc = (PropertyInfo prop, object obj, object val) => SetPropertyValue(obj, val, (Node x, string v) => x.LazyLabels = ResolveFromJson<List<string>>(val));
                getFunc = (PropertyInfo prop, object obj) => ResolveToJson(GetPropertyValue(obj, (Node x) => x.Labels));
                break;
            case nameof(NodeRecord.ChildAssetTypeInfo):
                setFunc = (PropertyInfo prop, object obj, object val) => SetPropertyValue(obj, val, (Node x, string v) => x.LazyChildAssetTypeInfo = ResolveFromJson<List<AssetProperties>>(val));
                getFunc = (PropertyInfo prop, object obj) => ResolveToJson(GetPropertyValue(obj, (Node x) => x.ChildAssetTypeInfo));
                break;
            // The cases from here on flatten nested objects into columns. Setters dereference the
            // nested object directly, so they rely on CreateInstance having created it; getters
            // use ?. and read null when it is missing.
            case nameof(NodeRecord.AssetType):
                setFunc = (PropertyInfo prop, object obj, object val) =>SetPropertyValue(obj, val, (Node x, string v) => x.AssetProperties.AssetType = v);
                getFunc = (PropertyInfo prop, object obj) => GetPropertyValue(obj, (Node x) => x.AssetProperties?.AssetType);
                break;
            // The setter takes a non-nullable int, so a NULL content_version throws in
            // SetPropertyValue, while the getter yields a null int? when ContentProperties is
            // missing.
            case nameof(NodeRecord.ContentVersion):
                setFunc = (PropertyInfo prop, object obj, object val) =>SetPropertyValue(obj, val, (Node x, int v) => x.ContentProperties.Version = v);
                getFunc = (PropertyInfo prop, object obj) => GetPropertyValue(obj, (Node x) => x.ContentProperties?.Version);
                break;
            // DateTimeOffset? lets a NULL content_date load as null.
            case nameof(NodeRecord.ContentDate):
                setFunc = (PropertyInfo prop, object obj, object val) =>SetPropertyValue(obj, val, (Node x, DateTimeOffset? v) => x.ContentProperties.ContentDate = v);
                getFunc = (PropertyInfo prop, object obj) => GetPropertyValue(obj, (Node x) => x.ContentProperties?.ContentDate);
                break;
            case nameof(NodeRecord.ContentExtension):
                setFunc = (PropertyInfo prop, object obj, object val) =>SetPropertyValue(obj, val, (Node x, string v) => x.ContentProperties.Extension = v);
                getFunc = (PropertyInfo prop, object obj) => GetPropertyValue(obj, (Node x) => x.ContentProperties?.Extension);
                break;
            // ContentMd5 maps to ContentProperties.MD5; the names differ, so the same-name
            // fallback could not find it.
            case nameof(NodeRecord.ContentMd5):
                setFunc = (PropertyInfo prop, object obj, object val) =>SetPropertyValue(obj, val, (Node x, string v) => x.ContentProperties.MD5 = v);
                getFunc = (PropertyInfo prop, object obj) => GetPropertyValue(obj, (Node x) => x.ContentProperties?.MD5);
                break;
            // As with content_version, loading a NULL content_size throws because long is not
            // nullable.
            case nameof(NodeRecord.ContentSize):
                setFunc = (PropertyInfo prop, object obj, object val) =>SetPropertyValue(obj, val, (Node x, long v) => x.ContentProperties.Size = v);
                getFunc = (PropertyInfo prop, object obj) => GetPropertyValue(obj, (Node x) => x.ContentProperties?.Size);
                break;
            case nameof(NodeRecord.ContentType):
                setFunc = (PropertyInfo prop, object obj, object val) =>SetPropertyValue(obj, val, (Node x, string v) => x.ContentProperties.ContentType = v);
                getFunc = (PropertyInfo prop, object obj) => GetPropertyValue(obj, (Node x) => x.ContentProperties?.ContentType);
                break;
            case nameof(NodeRecord.ClientDateCreated):
                setFunc = (PropertyInfo prop, object obj, object val) =>SetPropertyValue(obj, val, (Node x, DateTimeOffset? v) => x.ClientProperties.DateCreated = v);
                getFunc = (PropertyInfo prop, object obj) => GetPropertyValue(obj, (Node x) => x.ClientProperties?.DateCreated);
                break;
            case nameof(NodeRecord.ClientDateUpdated):
                setFunc = (PropertyInfo prop, object obj, object val) =>SetPropertyValue(obj, val, (Node x, DateTimeOffset? v) => x.ClientProperties.DateUpdated = v);
                getFunc = (PropertyInfo prop, object obj) => GetPropertyValue(obj, (Node x) => x.ClientProperties?.DateUpdated);
                break;
            case nameof(NodeRecord.Hidden):
                // Settings is created by the Node constructor; a node without Settings is saved as
                // not hidden.
                setFunc = (PropertyInfo prop, object obj, object val) =>SetPropertyValue(obj, val, (Node x, bool v) => x.Settings.Hidden = v);
                getFunc = (PropertyInfo prop, object obj) => GetPropertyValue(obj, (Node x) => x.Settings?.Hidden ?? false);
                break;
        }

        // Fallback for each property without a case: it finds the object property with the same C#
        // property name, not the column name, and copies the value through reflection unchanged.
        // Example: the record's Version is looked up as Version on the object, separate from the
        // ContentProperties.Version that ContentVersion uses.
        if(setFunc is null || getFunc is null)
        {
            var lookup = p.Name;
            var objectProp = GetObjectProperties().Where(x=> x.Name == lookup).FirstOrDefault();

            if (objectProp == null)
                return false;

            setFunc = setFunc ?? ((PropertyInfo prop, object obj, object val) => objectProp.SetValue(obj, val));
            getFunc = getFunc ?? ((PropertyInfo prop, object obj) => objectProp.GetValue(obj));
        }

        cols.Add(new MappedColumn(p, setFunc, getFunc, createFlags));
        return true;
    }

    /// <summary>
    /// Builds the column list from the type returned by GetSchema, not from t itself, so every type
    /// passed to this mapper gets the same columns.
    /// </summary>
    public List<TableMapping.Column> GetColumns(Type t, CreateFlags createFlags = CreateFlags.None)
    {
        if(t is null) throw new ArgumentNullException(nameof(t), "[NullGuard] t is null.");

        var schemaType = GetSchema(t);
        var props = schemaType.GetProperties(
                                BindingFlags.Public
                                | BindingFlags.Instance
                                | BindingFlags.SetProperty);
        var cols = new List<TableMapping.Column>();

        foreach (var p in props)
        {
            // Read-only properties and properties marked Ignore (inherited attributes included)
            // are left out. Any other property that AddColumn cannot map throws, so a new record
            // property needs either a case or a same-named object property.
            var ignore = p.GetCustomAttributes(typeof(IgnoreAttribute), true).Length != 0;

            if (p.CanWrite && !ignore)
            {
                if(!AddColumn(cols, p, createFlags))
                    throw new NotSupportedException($"Could not matching property for '{p.Name}' on '{schemaType.Name}'.");
            }
        }

        return cols ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{typeof(List<TableMapping.Column>).Name} {nameof(GetColumns)}' is null.");
    }

    /// <summary>
    /// Ignores t beyond the null check and returns a Node. ClientProperties, ContentProperties and
    /// AssetProperties are created here because the flattening setters write into them without null
    /// checks.
    /// </summary>
    public virtual object CreateInstance(Type t) 
    {
        if(t is null) throw new ArgumentNullException(nameof(t), "[NullGuard] t is null.");
        return new Node()
        {
            ClientProperties = new ClientProperties(),
            ContentProperties = new ContentProperties(),
            AssetProperties = new AssetProperties(),
        } ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(Object)} {nameof(CreateInstance)}' is null.");
    }

    /// <summary>
    /// Column layout of the nodes table. Each property becomes a column through AddColumn, and
    /// values reach the Node object only through the delegates built there.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
    [Table("nodes")]
    [ExcludeFromCodeCoverage]
    public class NodeRecord
    {
        /// <summary>
        /// NodeId, Name and Status carry the same index name, ix_node_by_name_and_parent, so they
        /// are grouped under one index.
        /// </summary>
        [PrimaryKey][Column("id")][Indexed(Name = "ix_node_by_name_and_parent")] public string NodeId             { get; set; }
        [Column("name")][Indexed(Name = "ix_node_by_name_and_parent")]           public string Name               { get; set; }
        [Column("kind")]                                                  public virtual string Kind               { get; set; }
        [Column("parents")]                                               public virtual string Parents            { get; set; }
        [Column("labels")]                                                public virtual string Labels             { get; set; }
        [Column("childAssetTypeInfo")]                                    public virtual string ChildAssetTypeInfo { get; set; }
        [Column("assetType")]                                             public virtual string AssetType          { get; set; }
        [Column("createdDate")]                                           public DateTimeOffset CreatedDate        { get; set; }
        [Column("modifiedDate")]                                          public DateTimeOffset ModifiedDate       { get; set; }
        [Column("isRoot")]                                                public bool IsRoot                       { get; set; }
        [Column("isShared")]                                              public bool IsShared                     { get; set; }
        [Column("restricted")]                                            public bool Restricted                   { get; set; }
        [Column("createdBy")]                                             public string CreatedBy                  { get; set; }
        [Column("description")]                                           public string Description                { get; set; }
        [Column("eTagResponse")]                                          public string ETagResponse               { get; set; }
        [Column("status")][Indexed(Name = "ix_node_by_name_and_parent")]         public string Status                     { get; set; }
        [Column("purge_reason")]                                          public string PurgeReason                { get; set; }
        [Column("protectedFolder")]                                       public bool ProtectedFolder              { get; set; }
        [Column("version")]                                               public int Version                       { get; set; }
        [Column("content_date")]                                          public DateTimeOffset? ContentDate       { get; set; }
        [Column("content_type")]                                          public string ContentType                { get; set; }
        [Column("content_extension")]                                     public string ContentExtension           { get; set; }
        [Column("content_md5")][Indexed(Name = "IX_md5")]                        public string ContentMd5                 { get; set; }
        [Column("content_size")]                                          public long ContentSize                  { get; set; }
        [Column("content_version")]                                       public int ContentVersion                { get; set; }
        [Column("client_dateCreated")]                                    public DateTimeOffset? ClientDateCreated { get; set; }
        [Column("client_dateUpdated")]                                    public DateTimeOffset? ClientDateUpdated { get; set; }
        [Column("hidden")]                                                public bool Hidden                       { get; set; }
    }
    /// <summary>
    /// Returns NodeRecord for every t; subclasses override this to add columns.
    /// </summary>
    public virtual Type GetSchema(Type t) 
    {
        if(t is null) throw new ArgumentNullException(nameof(t), "[NullGuard] t is null.");
        return typeof(NodeRecord) ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(Type)} {nameof(GetSchema)}' is null.");
    }
}
