/*
 * Async account calls: two bool-returning updates and a profile image lookup by avatar node ID.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services;

public interface IAccountService
{
    Task<bool> UpdateAccountInfo();

    Task<string> GetProfileImage(string avatarNodeId);

    Task<bool> UpdateUsageInfo();
}
