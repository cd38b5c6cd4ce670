/*
 * Wires the sign-in, token and remote-service types into the Autofac container, mostly by mapping
 * each implementation to the interface callers depend on. Registrations marked SingleInstance give
 * one shared object for the whole container, so state such as stored tokens, network status or the
 * sign-in window is common to every consumer. The others have no lifetime set, so every resolve
 * builds a fresh object.
 */
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services;
using Amazon.Auth.Map.Services.Panda;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Authentication;
using Autofac;
using JetBrains.Annotations;
using NullGuard;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Config
{
    [UsedImplicitly]
    [NullGuard(ValidationFlags.None)]
    [ExcludeFromCodeCoverage]//since no logic
    internal class AmazonAuthMapModule : Module
    {
        /// <summary>
        /// Registration order does not matter here, since each entry maps a separate type and none
        /// replaces another.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // One shared portal address object serves every sign-in consumer.
            builder
                .RegisterType<AmazonCloudDriveAuthPortalUrl>()
                .As<IAuthPortalUrl>()
                .SingleInstance();

            // These providers and metadata types have no lifetime set, so each consumer gets its
            // own instance.
            builder
                .RegisterType<ClientIdProvider>()
                .As<IClientIdProvider>();

            builder
                .RegisterType<DomainProvider>()
                .As<IDomainProvider>();

            builder
                .RegisterType<FraudMetadata>()
                .As<IFraudMetadata>();


            builder
                .RegisterType<MAPMetadata>()
                .As<IMAPMetadata>();

            // One sign-in page address (with its code verifier) for each login window.
            builder
                .RegisterType<UrlForAuthCode>();

            builder
                .RegisterType<NetworkDetector>()
                .As<INetworkDetector>()
                .SingleInstance();

            builder
                .RegisterType<AuthService>()
                .As<IAuthService>()
                .SingleInstance();

            // PandaService is registered only under its own class name, so it can be resolved only
            // by that name. Callers asking for IPandaService get RetriablePandaService instead.
            builder
                .RegisterType<PandaService>()
                .SingleInstance();

            builder
                .RegisterType<RetriablePandaService>()
                .As<IPandaService>()
                .SingleInstance();

            // A single token provider means every service reads and writes the same token state.
            builder
                .RegisterType<EncryptedFileTokenProvider>()
                .As<ITokenProvider>()
                .SingleInstance();

            builder
                .RegisterType<AmazonPandaSettings>()
                .As<IPandaSettings>();

            // Held as one instance so the app works with a single sign-in window object rather
            // than opening one per consumer.
            builder
                .RegisterType<AppRestartAuthPortalWindow>()
                .As<IAuthPortalWindow>()
                .SingleInstance();

            // Not shared: a new handler is built for each consumer that needs one.
            builder
                .RegisterType<AppRestartInvalidRefreshTokenHandler>()
                .As<IInvalidRefreshTokenHandler>();

            builder
                .RegisterType<Environment>()
                .As<IEnvironment>()
                .SingleInstance();

            builder
                .RegisterType<AmazonAuthLogger>()
                .As<ILogger>()
                .SingleInstance();
        }
    }
}
