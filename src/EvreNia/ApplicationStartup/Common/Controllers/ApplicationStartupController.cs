/*
 * Routes the start-up pages to helpers of SecretOwnerLoginControllerBase and keeps no state of its
 * own. Each action only picks a helper and shapes its argument. The GET and POST of a page share
 * one action name, and the empty-path route also lets "/" reach AskPassword.
 */
using EvreNia.ApplicationStartup.Common.Models;
using EvreNia.ApplicationStartup.Common.Services;
using EvreNia.ApplicationStartup.Common.Services.Models;
using EvreNia.Core.ApplicationService.Auth;
using EvreNia.Ldap.Models;
using Microsoft.AspNetCore.Mvc;

namespace EvreNia.ApplicationStartup.Common.Controllers
{
	/// <summary>
	/// The program's routes of the owner password, the SQL user password and the status page.
	/// </summary>
	public class ApplicationStartupController : SecretOwnerLoginControllerBase
	{
		public ApplicationStartupController(IConfiguration configuration, IHostApplicationLifetime lifetime, IHostEnvironment environment, IAuthService authService, IPasswordService passwordService, IResouceService resourceService, IHttpContextAccessor httpContextAccessor, IGeneratorService generatorService) : base(configuration, lifetime, environment, authService, passwordService, resourceService, httpContextAccessor, generatorService)
		{
		}

		[HttpGet]
		public IActionResult Index() => IsDatabaseReadyForInit() ? SqlPasswordInit() : WelcomeInit();

		/// <summary>
		/// The cast to string? picks the string overload of AskPasswordInit rather than the
		/// SecretPasswordModel one.
		/// </summary>
		[HttpGet]
		public IActionResult AskPassword() => AskPasswordInit((string?)null);

		[HttpPost]
		public IActionResult AskPassword(SecretPasswordModel model) => AskPasswordInit(model);

		[HttpGet]
		public IActionResult AskSqlUserPassword() => AskSqlUserPasswordInit((string?)null);

		/// <summary>
		/// Model binding ignores case, so a posted field named SqlPassword fills sqlPassword.
		/// </summary>
		[HttpPost]
		public IActionResult AskSqlUserPassword(string sqlPassword) => AskInitializaSqlUserPassword(new AppAdminLoginModel { AppStartPassword = sqlPassword });

		/// <summary>
		/// [FromBody] reads JSON, not form fields, and the tests post JSON here.
		/// </summary>
		[HttpPost]
		public IActionResult SqlUser([FromBody] SecretSqlUserModel model) => AskSqlUserPasswordInit(model);
	}
}
