/*
 * Registers the services that identify, enumerate and count files on disk. Types holding shared
 * state, the extended-attribute reader and the folder file counter, are single instances. The rest
 * are built fresh on each resolve.
 */
using Autofac;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.Url.Handlers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using NullGuard;
using System.Reflection;
using Module = Autofac.Module;

namespace Amazon.CloudDrive.Config
{
    /// <summary>
    /// Module here is Autofac's, through the alias above, because System.Reflection also defines a
    /// Module type.
    /// </summary>
    [UsedImplicitly]
    [NullGuard(ValidationFlags.None)]
    internal class FileSystemModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MacSystemFileIdentifier>()
                .As<ISystemFileIdentifier>();

            builder
                .RegisterType<ExtendedFileAttributes>()
                .As<IExtendedFileAttributes>()
                .SingleInstance();
            
            // Both photo library enumerators are registered only under their concrete types, which
            // is the same as RegisterType alone, so they are resolved by class and not by an
            // interface.
            builder
                .RegisterType<PhotoLibraryEnumerator>()
                .As<PhotoLibraryEnumerator>();

            builder
                .RegisterType<PhotoLibraryFallbackEnumerator>()
                .As<PhotoLibraryFallbackEnumerator>();

            builder
                .RegisterType<FileSystemEnumeratorResolver>()
                .As<IFileSystemEnumeratorResolver>();

            builder.RegisterType<FolderFileCounter>().As<IFolderFileCounter>().SingleInstance();

            // The base call comes after the registrations; it adds nothing they depend on.
            base.Load(builder);
        }
    }
}
