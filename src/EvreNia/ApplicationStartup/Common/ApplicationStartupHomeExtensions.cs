/*
 * Maps GET "/" to a placeholder page saying that application startup is still in progress. It is
 * also where the startup builder's 404 redirect sends a request, with the original path in "ret".
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Caching.Distributed;
using Razor.Templating.Core;

namespace EvreNia.ApplicationStartup.Common;

public static class ApplicationStartupHomeExtensions
{
	public static void MapApplicationStartupHomePage(this IEndpointRouteBuilder endpoints)
	{
		endpoints.MapGet("/", async context =>
		{
			var viewData = new Dictionary<string, object>()
			{
				{ "Title", "Alkalmazás beállítás folyamatban" },
				{ "Url", "/" },
				{ "Description", "Az alkalmazás indítása folyamatban, kérem próbálja újra később" },
			};
			// Renders the view with a null model, so Title, Url and Description reach it only
			// through ViewData; the rendered HTML string is then written to the response.
			string result = await RazorTemplateEngine.RenderAsync("~/Views/ApplicationStartupHome/appinitializationinprogress.cshtml", null, viewData);
			await context.Response.WriteAsync(result);
		});
	}
}
