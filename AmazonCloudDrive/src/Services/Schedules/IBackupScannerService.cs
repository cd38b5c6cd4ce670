/*
 * Accepts a BackupScanRequest synchronously, and asynchronously creates and scans either a default
 * backup or an ordinary backup for a path.
 */
namespace Amazon.CloudDrive.Services.Schedules;

using System.Threading.Tasks;

public interface IBackupScannerService
{
    public void RequestScan(BackupScanRequest backupScanRequest);
    public Task CreateAndScanDefaultBackup(string path);
    public Task CreateAndScanBackup(string path);
}
