using EvreNia.Database;

namespace EvreNia.ApplicationStartup.Common.Controllers
{
	public partial class SecretOwnerLoginControllerBase
	{
		/// <summary>
		/// True once the SQL set-up is done.
		/// </summary>
		protected bool IsAlreadyRunning => HttpContext.RequestServices.GetRequiredService<IApplicationDatabaseConnectionStateService>().IsSqlSetupDone();
	}
}
