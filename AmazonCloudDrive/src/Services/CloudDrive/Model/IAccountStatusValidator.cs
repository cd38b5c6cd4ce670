/*
 * Contract for fetching the account status, judging a status valid, and signing out with optional
 * restart.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.CloudDrive.Model;

public interface IAccountStatusValidator
{
    Task<AccountInfoStatus> ValidateAccountStatus();

    bool IsAccountValid(AccountInfoStatus status);

    Task SignOut(bool shouldRestart = false);
}
