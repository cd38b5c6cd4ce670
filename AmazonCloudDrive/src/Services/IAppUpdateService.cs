/*
 * Update flow driven by IUpdateSettings: an eligibility check, an async update that defaults to
 * Quiet stub installer mode, and a failure dialog.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Services;

public interface IAppUpdateService
{
    bool IsCustomerEligibleForUpdate(IUpdateSettings settings);

    Task<bool> UpdateApp(IUpdateSettings settings, StubInstallerMode stubInstallerMode = StubInstallerMode.Quiet);

    Task ShowUpdateFailedDialogAsync();
}
