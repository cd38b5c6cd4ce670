/*
 * Adds to IWindowService an async ShowAsync that takes a url and returns a bool.
 */
using System.Threading.Tasks;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public interface ICampaignWindowService : IWindowService
    {
        Task<bool> ShowAsync(string url);
    }
}
