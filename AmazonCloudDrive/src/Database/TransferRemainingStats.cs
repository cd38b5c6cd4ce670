/*
 * Count and byte total of transfers still remaining.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Database;

[ExcludeFromCodeCoverage]
public class TransferRemainingStats
{
    public int TransferRemainingCount { get; set; }
    public long TransferRemainingBytes { get; set; }
}
