/*
 * Builds the startup web host around three callbacks supplied at construction. Build registers the
 * shared services first, then runs the service callback, then builds the app. It then wires the
 * middleware and calls the two pipeline callbacks at fixed points: after UseRouting, and after the
 * hub and controller routes are mapped. The two static factories create the console variant and
 * the web page variant. Both share ConfigureDatabaseServices, which selects the connection string,
 * chooses how its password is supplied and registers the secret-store context factory.
 */
using EvreNia.ApplicationStartup.Common.Models;
using EvreNia.ApplicationStartup.Common.Module;
using EvreNia.Core.Database;
using EvreNia.Core.EntityFramework;
using EvreNia.Core.Helpers;
using EvreNia.Core.Module;
using EvreNia.Database;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Razor.Templating.Core;
using Serilog;
using System.Reflection;
using System.Security.Cryptography;

namespace EvreNia.ApplicationStartup.Common;

public sealed class ApplicationStartupWebApplicationBuilder<TWebApplicationProgram> where TWebApplicationProgram : class
{
	private string[] _args;
	private readonly string _appDataPath;
	private readonly string _hostedAppsettingsJsonPath;
	private readonly Action<IServiceCollection, IConfiguration, IWebHostEnvironment> _configureServices;
	private readonly Action<WebApplication> _usePipelineAfterRouting;
	private readonly Action<WebApplication> _usePipelineAfterAll;

	public ApplicationStartupWebApplicationBuilder(
		string[] args,
		string appDataPath,
		string hostedAppsettingsJsonPath,
		Action<IServiceCollection, IConfiguration, IWebHostEnvironment> configureServices,
		Action<WebApplication> usePipelineAfterRouting,
		Action<WebApplication> usePipelineAfterAll
		)
	{
		_args = args;
		_appDataPath = appDataPath;
		_hostedAppsettingsJsonPath = hostedAppsettingsJsonPath;
		_configureServices = configureServices;
		_usePipelineAfterRouting = usePipelineAfterRouting;
		_usePipelineAfterAll = usePipelineAfterAll;
	}

	public WebApplication Build()
	{
		WebApplicationBuilder builder = WebApplication.CreateBuilder(_args);

		builder.Services.AddApplicationStartup();

		// Because optional is true, a missing file is ignored. It is added after the default
		// sources, so its keys override appsettings, environment variables and command-line
		// values.
		builder.Configuration.AddJsonFile(_hostedAppsettingsJsonPath, optional: true);

		builder.Services.AddSerilog();
		builder.Services.AddControllersWithViews().AddApplicationPart(typeof(TWebApplicationProgram).Assembly);
		builder.Services.AddRazorTemplating();
		builder.Services.AddSignalR();

		// Points the file share at the app data folder handed to the constructor.
		builder.Services.Configure<FileSettingsOptions>(options =>
		{
			options.FileSharePath = _appDataPath;
		});

		// Alkalmazás use eseményei
		_configureServices(builder.Services, builder.Configuration, builder.Environment);

		// App
		WebApplication app = builder.Build();

		app.UseSerilogRequestLogging();

		// Logs any exception thrown further down the pipeline under the "ExeptionLoggerMiddleware"
		// category, then rethrows it so it keeps propagating.
		app.Use(async (context, next) =>
		{
			try
			{
				await next();
			}
			catch (Exception ex)
			{
				var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("ExeptionLoggerMiddleware");
				logger.LogError(ex, "Unhandled exception!");
				throw;
			}
		});

		if (app.Environment.IsDevelopment())
		{
			app.UseDeveloperExceptionPage();
		}
		if (!app.Environment.IsDevelopment())
		{
			app.UseExceptionHandler("/Home/Error");
			app.UseHsts();
		}

		// When SetForwardedScheme parses as true, the request scheme is rewritten to https before
		// UseHttpsRedirection runs. The request then counts as HTTPS and is not redirected. A
		// missing or unparsable value leaves the scheme unchanged.
		if (bool.TryParse(app.Configuration["SetForwardedScheme"], out bool useHttpsScheme) && useHttpsScheme)
		{
			app.Use(async (context, next) =>
			{
				context.Request.Scheme = "https";
				await next();
			});
		}

		app.UseHttpsRedirection();

		app.UseStaticFiles();

		app.UseRouting();

		// Callback slot between routing and endpoint mapping; the web page variant adds session
		// middleware here.
		_usePipelineAfterRouting(app);

		app.MapHub<ApplicationStartupHub>("applicationStartupHub");
		app.MapControllerRoute(
			name: "default",
			pattern: "{controller=Home}/{action=Index}/{id?}");

		// Runs after the hub and controller routes are mapped; the web page variant maps the
		// secret owner login endpoints here.
		_usePipelineAfterAll(app);

		// Acts only after the rest of the pipeline returns. A 404 whose response has not started
		// is turned into a redirect to the root, carrying the escaped path and query. For example,
		// "/a/b?x=1" becomes "/?ret=%2Fa%2Fb%3Fx%3D1".
		app.Use(async (context, next) =>
		{
			await next();

			if (context.Response.StatusCode == 404 && !context.Response.HasStarted)
			{
				var originalPath = Uri.EscapeDataString(context.Request.Path + context.Request.QueryString);
				context.Response.Redirect("/?ret=" + originalPath);
			}
		});

		return app;
	}

	/// <summary>
	/// Console variant: empty args, only the database services, and both pipeline callbacks do
	/// nothing.
	/// </summary>
	public static ApplicationStartupWebApplicationBuilder<TWebApplicationProgram> CreateWebApplicationBuilderForReadPasswordByConsole(
		string appDataPath,
		string hostedAppsettingsJsonPath,
		bool applicationStartupTestInDevelopment
		)
	{
		return new ApplicationStartupWebApplicationBuilder<TWebApplicationProgram>(
			[],
			appDataPath,
			hostedAppsettingsJsonPath,
			configureServices: (services, configuration, environment) =>
			{
				ConfigureDatabaseServices(services, configuration, environment, applicationStartupTestInDevelopment);
			},
			usePipelineAfterRouting: (app) =>
			{
			},
			usePipelineAfterAll: (app) =>
			{
			}
		);
	}

	/// <summary>
	/// Web page variant: on top of the database services, it adds session state, the connection
	/// state service and the secret owner login endpoints.
	/// </summary>
	public static ApplicationStartupWebApplicationBuilder<TWebApplicationProgram> CreateWebApplicationBuilderForReadPasswordByWebPage(
		string appDataPath,
		string hostedAppsettingsJsonPath,
		Microsoft.Extensions.Caching.Distributed.MemoryDistributedCache distributedCache,
		bool applicationStartupTestInDevelopment
		)
	{
		return new ApplicationStartupWebApplicationBuilder<TWebApplicationProgram>(
			[],
			appDataPath,
			hostedAppsettingsJsonPath,
			configureServices: (services, configuration, environment) =>
			{
				ConfigureDatabaseServices(services, configuration, environment, applicationStartupTestInDevelopment);

				// Returns the caller's cache instance, so the session data lives in the same cache
				// object the caller created.
				services.AddSingleton<IDistributedCache>((serviceProvider) => distributedCache);
				services.AddSession(options =>
				{
					// If the configuration key is missing, the session middleware keeps its default
					// cookie name.
					options.Cookie.Name = configuration.GetValue<string>("ApplicationStartup:SessionCookieName") ?? options.Cookie.Name;
					// Sessions idle for five minutes expire.
					options.IdleTimeout = TimeSpan.FromMinutes(5);
					options.Cookie.HttpOnly = true;
					options.Cookie.IsEssential = true;
				});

				services.AddSingleton<IApplicationDatabaseConnectionStateService, ApplicationDatabaseConnectionStateService>();
			},
			usePipelineAfterRouting: (app) =>
			{
				app.UseSession();
			},
			usePipelineAfterAll: (app) =>
			{
				app.UseEndpoints((endpoints) =>
				{
					DeveloperSettings developerSettings = DeveloperSettings.Create(app.Configuration, app.Environment);
					endpoints.MapSecretOwnerLogin(app, developerSettings);
				});
			}
		);
	}

	/// <summary>
	/// Throws DatabaseOptionsException when Database.ConnectionStrings is absent. Throws
	/// InvalidOperationException when no entry's ConnectionStringName equals
	/// DefaultConnectionStringName.
	/// </summary>
	private static void ConfigureDatabaseServices(
		IServiceCollection services,
		IConfiguration configuration,
		IWebHostEnvironment environment,
		bool applicationStartupTestInDevelopment
		)
	{
		DatabaseOptions dbOptions = new();
		// Binding into a fresh instance leaves ConnectionStrings null when the section or key is
		// missing, which the check below turns into an exception at startup.
		configuration.GetSection("Database").Bind(dbOptions);

		services.Configure<DatabaseOptions>(configuration.GetSection("Database"));

		if (dbOptions == null)
		{
			throw new DatabaseOptionsException("The \"Database\" database configuration section was not found.");
		}

		if (dbOptions.ConnectionStrings == null)
		{
			throw new DatabaseOptionsException("The \"Database.ConnectionStrings\" database configuration is empty.");
		}

		// Uses the unprotected password builder only in Development without the "test" flag; every
		// other case uses the protected one.
		if (environment.IsDevelopment() && !applicationStartupTestInDevelopment)
		{
			services.AddSingleton<IConnectionStringBuilder, UnprotectedPasswordConnectionStringBuilder>();
		}
		else
		{
			services.AddSingleton<IConnectionStringBuilder, ProtectedPasswordConnectionStringBuilder>();
		}

		// Kinyerjük az appsettings.json -ből, az "Database:ConnectionStrings" szekció tartalmából, a "DefaultConnectionStringName"-nek megfelelő "ConnectionStringName" nevű kapcsolathoz tartozó beállításokat és eltároljuk a Singleton példányban
		var connectionStringParameters = dbOptions.ConnectionStrings.FirstOrDefault(cs => cs.ConnectionStringName == dbOptions.DefaultConnectionStringName)
			?? throw new InvalidOperationException($"A(z) {dbOptions.DefaultConnectionStringName} nevű ConnectionString nem található.");

		// Konkrét ConnectionStringParameters beinjektálása a DI konténerbe
		services.AddSingleton<IConnectionStringParametersProvider>((serviceProvider) =>
		{
			return new ConnectionStringParametersProvider(connectionStringParameters);
		});

		// A titoktár az alapértelmezett kapcsolat szolgáltatóján, a jelszót az IConnectionStringBuilder teszi bele
		services.AddDbContextFactory<SecretOwnerDbContext>((serviceProvider, options) =>
		{
			// Runs when the container builds the context options rather than at registration, so
			// it uses the IConnectionStringBuilder registered above.
			string connectionString = serviceProvider.GetRequiredService<IConnectionStringBuilder>().Build(connectionStringParameters);
			// Throws KeyNotFoundException for a provider that has no entry in AssemblyNames.
			string migrationsAssembly = SecretOwnerDbContext.AssemblyNames[connectionStringParameters.Provider];
			// Npgsql gets UseNpgsql; any other provider value falls through to SQL Server.
			if (connectionStringParameters.Provider == EfCoreProvider.Npgsql)
			{
				options.UseNpgsql(connectionString, npgsqlOptions => npgsqlOptions.MigrationsAssembly(migrationsAssembly));
			}
			else
			{
				options.UseSqlServer(connectionString, sqlServerOptions => sqlServerOptions.MigrationsAssembly(migrationsAssembly));
			}
		});

		// Development mode is passed through to the data protection setup.
		services.AddApplicationFrameworkDataProtection(configuration, environment.IsDevelopment());
	}
}
