using System;
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Autofac.Builder;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public static class AutofacExtensions
    {
        public static IRegistrationBuilder<Mutable<T>, SimpleActivatorData, SingleRegistrationStyle> RegisterMutable<T>(this ContainerBuilder builder)
            where T : class
        {
            if (builder == null) {
                throw new ArgumentNullException("builder", "[NullGuard] builder is null.");
            }

            return builder.Register(context => {
                // The context passed to the lambda is valid only during this activation. A
                // resolved IComponentContext can safely be kept for later resolves.
                var localContext = context.Resolve<IComponentContext>();

                // T is resolved only when the delegate runs. It yields null rather than throwing
                // if T is not registered. It asks the app's resolver first, which holds what is
                // registered after the container was built (the signed-in customer).
                return new Mutable<T>(() => App.DependencyLocator?.GetService(typeof(T)) as T ?? localContext.ResolveOptional<T>());
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Autofac.Builder.IRegistrationBuilder`3<Amazon.CloudDrive.Mutable`1<T>,Autofac.Builder.SimpleActivatorData,Autofac.Builder.SingleRegistrationStyle> Amazon.CloudDrive.Config.AutofacExtensions::RegisterMutable(Autofac.ContainerBuilder)' is null.");
        }
    }
}
