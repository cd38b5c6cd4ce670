/*
 * Extends the node mapping with a selection flag and a parent id column. The schema adds selected
 * and node_parent_id to the nodes record, and the object type becomes SelectiveSyncNode. AddColumn
 * has no cases for IsSelected or ParentNodeId, so the inherited same-name fallback maps them to
 * properties of the same name on that type.
 */
using System.Reflection;
using SQLite;
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;

namespace Amazon.CloudDrive.Database.CloudDrive;

public class SelectiveSyncNodeRecordMapper : NodeRecordMapper
{
    /// <summary>
    /// Properties of SelectiveSyncNode, read once, so the fallback matches against that type's own
    /// members.
    /// </summary>
    private static readonly PropertyInfo[] ObjProps = typeof(SelectiveSyncNode).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);

    protected override PropertyInfo[] GetObjectProperties() => ObjProps;

    /// <summary>
    /// AssetProperties is created here so that a mapped assetType column can be
    /// set when a row is loaded.
    /// </summary>
    public override object CreateInstance(Type t) 
    {
        if(t is null) throw new ArgumentNullException(nameof(t), "[NullGuard] t is null.");
        return new SelectiveSyncNode()
        {
            ClientProperties = new ClientProperties(),
            ContentProperties = new ContentProperties(),
            AssetProperties = new AssetProperties(),
        } ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(Object)} {nameof(CreateInstance)}' is null.");
    }

    [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
    public class SelectiveSyncNodeRecord: NodeRecord
    {
        [Column("selected")] public bool IsSelected { get; set; }
        [Column("node_parent_id")] public string ParentNodeId { get; set; }
    }

    /// <summary>
    /// Without this override, GetColumns would build only the base nodes columns.
    /// </summary>
    public override Type GetSchema(Type t) 
    {
        if(t is null) throw new ArgumentNullException(nameof(t), "[NullGuard] t is null.");
        return typeof(SelectiveSyncNodeRecord) ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(Type)} {nameof(GetSchema)}' is null.");
    }
}
