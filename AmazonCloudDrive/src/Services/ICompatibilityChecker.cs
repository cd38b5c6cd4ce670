/*
 * Checks compatibility asynchronously and returns an IncompatibilityReason value.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;

namespace Amazon.CloudDrive.Services;

public interface ICompatibilityChecker
{
    Task<IncompatibilityReason> CheckCompatibility();
}
