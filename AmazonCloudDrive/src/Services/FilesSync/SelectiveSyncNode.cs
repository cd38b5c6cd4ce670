using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync
{
    //---------------------------------------------------------
    [ExcludeFromCodeCoverage]
    [TableMapper(typeof(SelectiveSyncNodeRecordMapper))]
    public class SelectiveSyncNode : Node
    {
        //---------------------------------------------------------
        public bool IsSelected { get; set; }

        //---------------------------------------------------------
        public string ParentNodeId { get; set; }
    }
    //---------------------------------------------------------
}
