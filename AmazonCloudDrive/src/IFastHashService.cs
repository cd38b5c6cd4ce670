/*
 * Computes a string result for a file path synchronously, and takes a CancellationToken.
 */
using System.Threading;

namespace Amazon.CloudDrive
{
    public interface IFastHashService
    {
        string Compute(string filePath, CancellationToken token);
    }
}
