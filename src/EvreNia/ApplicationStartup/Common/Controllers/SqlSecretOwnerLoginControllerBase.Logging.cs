/*
 * Gives the SQL set-up controllers a logger from the request's services.
 */
using Microsoft.Extensions.Logging;

namespace EvreNia.ApplicationStartup.Common.Controllers
{
	public partial class SqlSecretOwnerLoginControllerBase
	{
		/// <summary>
		/// This is resolved anew on each access, so it needs a current request.
		/// </summary>
		protected ILogger AppLogger => HttpContext.RequestServices.GetRequiredService<ILogger<SqlSecretOwnerLoginControllerBase>>();
	}
}
