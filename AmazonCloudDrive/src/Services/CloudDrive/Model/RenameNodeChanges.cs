/*
 * Holds a rename body carrying only the new name, as an INodeChange.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class RenameNodeChanges : INodeChange
    {
        public RenameNodeChanges()
        {
        }

        public string name { get; set; }
    }
}
