/*
 * Registers drag-and-drop types with Autofac: one shared option provider, every class in this
 * assembly assignable to IDragDropOption under that interface and itself, and the view model.
 */
using System.Reflection;
using Amazon.CloudDrive.Services.DragDrop;
using Amazon.CloudDrive.UI.DragDrop;
using Autofac;
using JetBrains.Annotations;
using Module = Autofac.Module;

namespace Amazon.CloudDrive.Config;

[UsedImplicitly]
public class DragDropModule : Module
{
    /// <inheritdoc />
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        Assembly assembly = Assembly.GetExecutingAssembly();
        builder.RegisterType<DragDropOptionProvider>().As<IDragDropOptionProvider>().SingleInstance();
        builder.RegisterAssemblyTypes(assembly)
            .Where(t => typeof(IDragDropOption).IsAssignableFrom(t))
            .As<IDragDropOption>()
            .AsSelf();
        // The container never disposes resolved view models; whoever resolves one owns its
        // disposal.
        builder.RegisterType<DragDropViewModel>().ExternallyOwned();
    }
}
