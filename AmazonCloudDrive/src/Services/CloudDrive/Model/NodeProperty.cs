/*
 * Holds one key and value that belong to a node id and an owner.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class NodeProperty
    {
        public string NodeId { get; set; }

        public string Owner { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
