/*
 * Extends the folder move body with a conflictResolution string for file moves.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class MoveFileNodeChanges : MoveFolderNodeChanges
    {
        public MoveFileNodeChanges()
        {
        }

        public string conflictResolution { get; set; }
    }
}
