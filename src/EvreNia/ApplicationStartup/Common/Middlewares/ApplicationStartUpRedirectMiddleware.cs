using EvreNia.Database;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace EvreNia.ApplicationStartup.Common.Middlewares
{
	/// <summary>
	/// Once the SQL set-up is done, every start-up action but the owner password page redirects to
	/// the start page.
	/// </summary>
	public class ApplicationStartUpRedirectMiddleware : IActionFilter
	{
		public void OnActionExecuting(ActionExecutingContext context)
		{
			if ((string?)context.RouteData.Values["action"] != "AskPassword"
				&& context.HttpContext.RequestServices.GetRequiredService<IApplicationDatabaseConnectionStateService>().IsSqlSetupDone())
			{
				context.Result = new RedirectResult("/");
			}
		}

		public void OnActionExecuted(ActionExecutedContext context)
		{
		}
	}
}
