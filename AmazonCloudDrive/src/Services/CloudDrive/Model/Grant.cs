/*
 * Holds one storage grant: a storage amount, an id, and whether it can stack.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class Grant
    {
        public Grant()
        {
        }

        public long grantStorage { get; set; }
        public string grantId { get; set; }
        public bool isStackable { get; set; }
    }
}
