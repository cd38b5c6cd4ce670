/*
 * A named startup step, with an async ShouldRun check and an async Run, both given a
 * StartupContext.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public interface IStartupTask
    {
        string Name { get; }
        Task<bool> ShouldRun(StartupContext args);
        Task Run(StartupContext args);
    }
}
