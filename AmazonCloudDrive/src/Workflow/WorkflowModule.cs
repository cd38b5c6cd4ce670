/*
 * Autofac module that scans the executing assembly and registers each IWorkflowTask type, the open
 * generic WorkflowManagerTask, and each WorkflowManager subclass.
 */
using System.Reflection;
using Autofac;
using Module = Autofac.Module;
using WorkflowManager = Amazon.CloudDrive.Workflow.WorkflowManager;

namespace Amazon.CloudDrive.Workflow
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class WorkflowModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            var executingAssembly = Assembly.GetExecutingAssembly();
            builder.RegisterAssemblyTypes(executingAssembly).Where(t => typeof(IWorkflowTask).IsAssignableFrom(t))
                   .AsImplementedInterfaces().AsSelf();
            builder.RegisterGeneric(typeof(Amazon.CloudDrive.StartupTasks.WorkflowManagerTask<>)).AsSelf();
            // Managers are single instances, so every resolution of a manager type returns the
            // same object and shares its state.
            builder.RegisterAssemblyTypes(executingAssembly).Where(t => typeof(Amazon.CloudDrive.Workflow.WorkflowManager).IsAssignableFrom(t))
                   .As<Workflow.WorkflowManager>().AsSelf().SingleInstance();
        }
    }
}
