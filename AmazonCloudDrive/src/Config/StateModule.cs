/*
 * Registers the app-wide state as singletons: the backup, download and sync transfer states, the
 * workers state machine and the app state.
 */
using Amazon.CloudDrive.Infrastructure.State;
using Autofac;
using JetBrains.Annotations;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Autofac.Builder;

namespace Amazon.CloudDrive.Config
{
    [UsedImplicitly]
    public sealed class StateModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Each transfer state is also registered as IXrayReport. Because the registration is
            // SingleInstance, the report and the state interface resolve to the same object, and
            // resolving all IXrayReport services yields these three states.
            builder.RegisterType<GlobalBackupTransferState>()
                .As<IGlobalBackupTransferState>()
                .As<Diagnostics.Xray.IXrayReport>()
                .SingleInstance();
            
            builder.RegisterType<GlobalDownloadTransferState>()
                .As<IGlobalDownloadTransferState>()
                .As<Diagnostics.Xray.IXrayReport>()
                .SingleInstance();
            
            builder.RegisterType<GlobalSyncTransferState>()
                .As<IGlobalSyncTransferState>()
                .As<Diagnostics.Xray.IXrayReport>()
                .SingleInstance();
            
            builder.RegisterType<WorkersStateMachine>()
                .As<IWorkersStateMachine>()
                .SingleInstance();
            
            builder.RegisterType<AppState>()
                .As<IAppState>()
                .SingleInstance();
        }
    }
}
