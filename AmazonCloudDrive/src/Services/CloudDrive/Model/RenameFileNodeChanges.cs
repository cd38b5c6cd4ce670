/*
 * Extends the rename body with a conflictResolution string for file renames.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class RenameFileNodeChanges : RenameNodeChanges
    {
        public RenameFileNodeChanges()
        {
        }

        public string conflictResolution { get; set; }
    }
}
