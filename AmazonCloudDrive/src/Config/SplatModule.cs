/*
 * Routes Splat logging through the app's ReactiveUILogger by way of one shared log manager.
 */
using Amazon.CloudDrive.Diagnostics;
using Autofac;
using Splat;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Config
{
	[ExcludeFromCodeCoverage]
	public class SplatModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			// The type argument t is ignored, so every requested logger is wrapped the same way.
			builder.Register(c => new FuncLogManager(t => new WrappingFullLogger(new ReactiveUILogger())))
				.As<ILogManager>()
				.SingleInstance();
		}
	}
}
