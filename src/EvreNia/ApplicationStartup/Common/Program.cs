using EvreNia.ApplicationStartup.Common.Services;
using EvreNia.Core.ApplicationError.Exceptions.ApplicationStartup;
using Microsoft.Extensions.Caching.Distributed;
using Serilog;

namespace EvreNia.ApplicationStartup.Common;
public class Program
{
	/// <summary>
	/// Asks the owner password in a web page, or with the argument "console" on the console; the
	/// argument "test" tries the protected passwords of the settings in Development.
	/// </summary>
	public static async Task<int> Main(string[] args)
	{
		Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
		string appDataPath = Path.Combine(AppContext.BaseDirectory, "App_Data");
		string hostedAppsettingsJsonPath = Path.Combine(AppContext.BaseDirectory, "appsettings.hosted.json");
		bool applicationStartupTestInDevelopment = args.Contains("test");

		if (args.Contains("console"))
		{
			WebApplication consoleApp = ApplicationStartupWebApplicationBuilder<Program>.CreateWebApplicationBuilderForReadPasswordByConsole(appDataPath, hostedAppsettingsJsonPath, applicationStartupTestInDevelopment).Build();
			consoleApp.MapApplicationStartupHomePage();
			await consoleApp.StartAsync();
			int exitCode = ReadOwnerPasswordOnConsole(consoleApp.Services);
			await consoleApp.StopAsync();
			return exitCode;
		}

		MemoryDistributedCache cache = new(new EvreNiaMemoryDistributedCacheOptions());
		WebApplication app = ApplicationStartupWebApplicationBuilder<Program>.CreateWebApplicationBuilderForReadPasswordByWebPage(appDataPath, hostedAppsettingsJsonPath, cache, applicationStartupTestInDevelopment).Build();
		await app.RunAsync();
		return 0;
	}

	/// <summary>
	/// Asks again after a wrong password or an unreachable secret store; 0 once a password is
	/// accepted, 1 at the end of the input.
	/// </summary>
	private static int ReadOwnerPasswordOnConsole(IServiceProvider services)
	{
		IPasswordService passwordService = services.GetRequiredService<IPasswordService>();
		IResouceService resourceService = services.GetRequiredService<IResouceService>();
		while (true)
		{
			Console.WriteLine(resourceService.GetStaticResource("IdentitySecretCA_SecretAdminPassword_Title"));
			string? password = Console.ReadLine();
			if (password == null)
			{
				return 1;
			}
			passwordService.SetSecretOwnerPassword(password);
			try
			{
				passwordService.CreateApplicationSecret(PasswordService.OwnerSecretName);
				return 0;
			}
			catch (OwnerPasswordWrongException)
			{
				Console.WriteLine(resourceService.GetStaticResource("HibasSecretOwnerPasswordDetailed"));
			}
			catch (OwnerAppNotStartedException)
			{
				Console.WriteLine(resourceService.GetStaticResource("NincsElinditvaAppformacoreInit"));
			}
		}
	}
}
