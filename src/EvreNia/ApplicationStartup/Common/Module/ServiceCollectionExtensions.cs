using EvreNia.Core.Abstractions;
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

            return typeof(ServiceCollectionExtensions).Assembly;
        }
    }
}
