/*
 * Holds a move body naming the source parent and the child id, both as strings.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class MoveFolderNodeChanges
    {
        public MoveFolderNodeChanges()
        {
        }

        public string fromParent { get; set; }
        public string childId { get; set; }
    }
}
