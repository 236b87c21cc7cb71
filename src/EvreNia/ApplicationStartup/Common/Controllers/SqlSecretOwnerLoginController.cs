/*
 * Serves the SQL set-up page. GET asks for the SQL passwords, and POST hands the whole posted form
 * to the base class, which reads its fields by name.
 */
using EvreNia.ApplicationStartup.Common.Services;
using EvreNia.Core.ApplicationService.Auth;
using Microsoft.AspNetCore.Mvc;

namespace EvreNia.ApplicationStartup.Common.Controllers
{
	/// <summary>
	/// The program's route of the SQL set-up.
	/// </summary>
	public class SqlSecretOwnerLoginController : SqlSecretOwnerLoginControllerBase
	{
		public SqlSecretOwnerLoginController(IConfiguration configuration, IHostApplicationLifetime lifetime, IHostEnvironment environment, IAuthService authService, IPasswordService passwordService, IResouceService resourceService, IHttpContextAccessor httpContextAccessor, IGeneratorService generatorService) : base(configuration, lifetime, environment, authService, passwordService, resourceService, httpContextAccessor, generatorService)
		{
		}

		[HttpGet]
		public IActionResult SqlInit() => AskSqlPasswords();

		/// <summary>
		/// The tests post the fields password_admin and password_secret.
		/// </summary>
		[HttpPost]
		public IActionResult? SqlInit(IFormCollection form) => AskSqlInit(form);
	}
}
