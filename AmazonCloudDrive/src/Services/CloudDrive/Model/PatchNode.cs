/*
 * Node subclass whose constructor sets Labels and Parents to null after the base Node constructor
 * has run.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class PatchNode : Node
    {
        public PatchNode()
        {
            Labels = null;
            Parents = null;
        }
    }
}
