using System.Threading.Tasks;

namespace Amazon.CloudDrive.Workflow
{
    /// <summary>
    /// One step of a workflow the WorkflowManager runs in order.
    /// </summary>
    public interface IWorkflowTask
    {
        string Name { get; }

        Task<bool> Run(StartupTasks.StartupContext args);

        bool ShouldRun(StartupTasks.StartupContext args);
    }
}
