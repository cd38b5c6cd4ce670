/*
 * Tries to reserve a long size for a path and returns a bool.
 */
namespace Amazon.CloudDrive.Services.Quota
{
    public interface IQuotaManager
    {
        bool TryReserveQuota(long size, string path);
    }
}
