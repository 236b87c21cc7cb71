/*
 * Maps two endpoints for setting the super-admin password. GET /admin renders the SuperadminInit
 * Razor view with an empty error list, and its form posts to /admin/superAdminPassword. The POST
 * trims the submitted password and asks the scoped ISuperAdminInitializerService to validate it.
 * On success it initializes the super admin, clears the session and redirects to the root; on
 * failure it re-renders the same view with the validation errors. Both handlers render outside MVC
 * through RazorTemplateEngine, passing a null model and a dictionary as view data.
 */
using EvreNia.ApplicationStartup.Common.Models;
using EvreNia.Core.Account;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EvreNia.ApplicationStartup.Common
{ 
    public static class SuperAdminInitializationExtensions
    {
        public static void MapReadSuperAdminPassword(this IEndpointRouteBuilder endpoints, IConfiguration configuration, DeveloperSettings developerSettings)
        {

            // AD beállítások beolvasása
            var secretOwnerADGroupName = configuration.GetValue<string>("ApplicationStartup:SecretOwnerADGroupName")!;

            endpoints.MapGet("/admin", async (context) =>
            {
                var viewDataOrViewBag = new Dictionary<string, object>();
                string viewPath = string.Empty;
                viewDataOrViewBag["Title"] = "Alkalmazás SuperAdmin jelszó beállítása";
                viewDataOrViewBag["Action"] = "/admin/superAdminPassword";
                viewDataOrViewBag["Description"] = "Kérem, adja meg az alkalmazás adminisztrátor (admin) felhasználó jelszavát";
                // Errors is set to an empty array so the same view can serve both the first
                // display and a failed post.
                viewDataOrViewBag["Errors"] = Array.Empty<string>();

                viewPath = "~/Views/SuperAdminInitialization/SuperadminInit.cshtml";
                 
                var renderResult = await Razor.Templating.Core.RazorTemplateEngine.RenderAsync(viewPath, null, viewDataOrViewBag);
                await context.Response.WriteAsync(renderResult);
            });

            endpoints.MapPost("/admin/superAdminPassword", async (context) =>
            {
                // VIEW Model
                var viewDataOrViewBag = new Dictionary<string, object>();
                string viewPath = string.Empty;


                // A missing field gives an empty string here, which goes to validation rather than
                // being rejected up front.
                string superAdminPassword = context.Request.Form["superAdminPassword"].ToString().Trim();
                // Resolved per request because the service is scoped, while this mapping method
                // runs only once when the endpoints are built.
                var superAdminInitializerService = context.RequestServices.GetRequiredService<ISuperAdminInitializerService>();

                var (isValidPassword, validationErrors) = await superAdminInitializerService.ValidatePasswordAsync(superAdminPassword);
                if (isValidPassword)
                {
                    // Runs only after validation succeeds, with the same trimmed password that was
                    // validated.
                    await superAdminInitializerService.InitializeSuperAdminAsync(superAdminPassword);
                    // Removes any session values stored before the password was set, so they do
                    // not carry into the redirected request.
                    context.Session.Clear();
                    context.Response.Redirect("/");
                }
                else
                {
                    viewDataOrViewBag["Title"] = "Alkalmazás SuperAdmin jelszó beállítása";
                    viewDataOrViewBag["Description"] = "Kérem, adja meg az alkalmazás adminisztrátor (admin) felhasználó jelszavát";
                    viewDataOrViewBag["Action"] = "/admin/superAdminPassword";
                    viewDataOrViewBag["Errors"] = validationErrors;

                    viewPath = "~/Views/SuperAdminInitialization/SuperadminInit.cshtml";

                    var renderResult = await Razor.Templating.Core.RazorTemplateEngine.RenderAsync(viewPath, null, viewDataOrViewBag);
                    await context.Response.WriteAsync(renderResult);
                }
            });
        }
    }
}
