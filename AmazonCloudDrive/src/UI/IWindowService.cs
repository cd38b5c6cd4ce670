/*
 * Adds a parameterless Show to the IWindowServiceBase members.
 */
namespace Amazon.CloudDrive.UI
{
    public interface IWindowService : IWindowServiceBase
    {
        void Show();
    }
}
