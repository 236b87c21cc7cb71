using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EvreNia.Core.Module;

public static class DataProtectionServiceCollectionExtensions
{
	/// <summary>
	/// One application name for every start of the program, so what one start protects the next
	/// one unprotects; the keys stay in the data protection's default key folder.
	/// </summary>
	public static IServiceCollection AddApplicationFrameworkDataProtection(this IServiceCollection services, IConfiguration configuration, bool isDevelopment)
	{
		services.AddDataProtection().SetApplicationName("EvreNia");
		return services;
	}
}
