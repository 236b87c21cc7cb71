/*
 * Registers the startup module's services in the dependency injection container and returns the
 * assembly that contains this class. The file system repository and the password, resource and
 * generator services are singletons, so one instance is shared by all requests for the life of the
 * process. Authentication, super-admin initialization and the redirect middleware are scoped, so
 * each request gets its own instance.
 */
using EvreNia.ApplicationStartup.Common.Middlewares;
using EvreNia.ApplicationStartup.Common.Services;
using EvreNia.Core.Abstractions;
using EvreNia.Core.Account;
using EvreNia.Core.ApplicationService.Auth;
using EvreNia.Core.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace EvreNia.ApplicationStartup.Common.Module
{
    public static class ServiceCollectionExtensions
    {
        public static Assembly AddApplicationStartup(this IServiceCollection services)
        {
            // Saját repository-k regisztrálása
            services.AddSingleton<IFileSystemRepository, FileSystemRepository>();

            // A start-up szolgáltatásai; a jelszó szolgáltatás a folyamat teljes idejére őrzi a tulajdonosi jelszót
            services.AddHttpContextAccessor();
            services.AddSingleton<IPasswordService, PasswordService>();
            services.AddSingleton<IResouceService, ResourceService>();
            services.AddSingleton<IGeneratorService, GeneratorService>();
            services.AddScoped<IAuthService, AuthService>();
            services.AddScoped<ISuperAdminInitializerService, SuperAdminInitializerService>();
            services.AddScoped<ApplicationStartUpRedirectMiddleware>();

            // The returned assembly is the same whatever was registered above.
            return typeof(ServiceCollectionExtensions).Assembly;
        }
    }
}
