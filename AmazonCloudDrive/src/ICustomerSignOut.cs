/*
 * Signs the customer out asynchronously, and shouldRestart defaults to true when it is omitted.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive
{
    public interface ICustomerSignOut
    {
        Task SignOut(bool shouldRestart = true);
    }
}
