/*
 * Default registrations for the two container builders: core services under their interfaces, and
 * the controllers.
 */
using eSign.Core;
using eSign.Core.ClientSettings;

using eSign.Server.Abstraction;
using eSign.Server.Controllers;
using eSign.Server.Infrastructures;
using eSign.Server.Services;

namespace eSign.Server.Extensions
{
	public static class ContainerBuildersExtensions
	{
		public static ServiceContainerBuilder RegisterDefault(this ServiceContainerBuilder builder)
		{
			// ILogger and ClientSettingsManager come from factories that return the shared
			// Log.Logger and ClientSettingsManager.Default, so container users get the same
			// instances as code that reads those directly.
			return builder.Register<ILogger>(_ => Log.Logger)
				.Register<ILicenseService, LicenseService>()
				.Register<ISessionService, SessionService>()
				.Register<IStorageServiceOptions, SessionStorageServiceOptions>()
				.Register<IStorageService, StorageService>()
				.Register<ClientSettingsManager>(_ => ClientSettingsManager.Default);
		}

		public static ControllerContainerBuilder RegisterDefault(this ControllerContainerBuilder builder)
		{
			return builder.Register<FileController>()
				.Register<ConversionController>()
				.Register<CertsController>()
				.Register<SignatureController>()
				.Register<ClientSettingsController>();
		}
	}
}
