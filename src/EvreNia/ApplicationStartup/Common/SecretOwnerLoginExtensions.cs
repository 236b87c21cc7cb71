using EvreNia.ApplicationStartup.Common.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace EvreNia.ApplicationStartup.Common;

public static class SecretOwnerLoginExtensions
{
	/// <summary>
	/// The start page is the owner password page; the admin password page is mapped beside it.
	/// </summary>
	public static void MapSecretOwnerLogin(this IEndpointRouteBuilder endpoints, WebApplication app, DeveloperSettings? developerSettings)
	{
		endpoints.MapControllerRoute(
			name: "secretOwnerLogin",
			pattern: "",
			defaults: new { controller = "ApplicationStartup", action = "AskPassword" });
		endpoints.MapReadSuperAdminPassword(app.Configuration, developerSettings!);
	}
}
