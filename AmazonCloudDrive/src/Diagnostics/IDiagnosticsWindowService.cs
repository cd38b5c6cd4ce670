/*
 * Declares a single parameterless Show call for a diagnostics window.
 */
namespace Amazon.CloudDrive.Diagnostics
{
    public interface IDiagnosticsWindowService
    {
        void Show();
    }
}
