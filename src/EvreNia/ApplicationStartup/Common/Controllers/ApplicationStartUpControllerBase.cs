/*
 * Holds the services shared by the startup controllers and gives them helpers that fill ViewData
 * with text from the resource service and render fixed Razor views for the startup screens. The
 * screens are initialization in progress, the secret owner password prompt, the SQL user password
 * prompt and the SQL password page. It also checks whether the admin secret database can be
 * reached. All fields are set once in the constructor and read by derived controllers. The helpers
 * call _resourceService directly, so they depend on the constructor having received a resource
 * service.
 */
using EvreNia.ApplicationStartup.Common.Services;
using EvreNia.ApplicationStartup.Common.Services.Models;
using EvreNia.Core.ApplicationService.Auth;
using EvreNia.Ldap.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Session;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using System.Text.Encodings.Web;

namespace EvreNia.ApplicationStartup.Common.Controllers
{
	public class ApplicationStartUpControllerBase : Controller
	{
		protected IPasswordService? _passwordService;
		protected IResouceService? _resourceService;
		protected IGeneratorService? _generatorService;
		protected IConfiguration _configuration;
		protected IAuthService _authService;
		protected readonly IHttpContextAccessor? _httpContextAccessor;
		/// <summary>
		/// Errors may be null here, while the two password prompts below always pass an array.
		/// </summary>
		protected IActionResult WelcomeInit(string[]? errors = null)
		{
			ViewData["Title"] = this._resourceService.GetStaticResource("ApplicationStartUpInitialization_Title");
			ViewData["Errors"] = errors;
			ViewData["Description"] = _resourceService.GetStaticResource("ApplicationStartUpInitialization_Description");

			return View("~/Views/ApplicationStartupHome/appinitializationinprogress.cshtml");
		}
		protected IActionResult AskPasswordInit(string? errorMessage = null)
		{
			// Errors is an empty array when there is no message, so the view can iterate it
			// without a null check.
			ViewData["Errors"] = errorMessage == null ? new string[] { } : new string[] { errorMessage };
			ViewData["Title"] = this._resourceService.GetStaticResource("IdentitySecretCA_SecretAdminPassword_Title");
			// Action is the URL the prompt form posts back to.
			ViewData["Action"] = "/ApplicationStartup/AskPassword";
			ViewData["Description"] = _resourceService.GetStaticResource("IdentitySecretCA_SecretAdminPassword_Description");

			return View("~/Views/SecretOwnerLogin/secretadmininit.cshtml");
		}
		protected IActionResult AskSqlUserPasswordInit(string? errorMessage = null)
		{
			ViewData["Errors"] = errorMessage == null ? new string[] { } : new string[] { errorMessage };
			ViewData["Title"] = this._resourceService.GetStaticResource("IdentitySecretCA_SqlUserSqlgUserPassword_Title");
			ViewData["Action"] = "/ApplicationStartup/AskSqlUserPassword";
			ViewData["Description"] = _resourceService.GetStaticResource("IdentitySecretCA_SqlUserSqlgUserPassword_Description");

			return View("~/Views/SecretOwnerLogin/secretadminsqllogin.cshtml");
		}

		protected IActionResult SqlPasswordInit()
		{
			ViewData["Title"] = this._resourceService.GetStaticResource("IdentitySecretCA_SqlInitialization_User_Passwords_Title");
			ViewData["Description"] = _resourceService.GetStaticResource("IdentitySecretCA_SqlInitialization_User_Passwords_Description");
			// HomeUrl gives the view a link back to the site root.
			ViewData["HomeUrl"] = "/";
			
			return View("~/Views/SecretOwnerLogin/sqlpassword.cshtml");
		}
		/// <summary>
		/// Builds a throwaway EF context from configuration only to test connectivity; it does not
		/// touch any schema.
		/// </summary>
		protected bool IsDatabaseReadyForInit()
		{
			// The connection string is read again on every call, so configuration changes take
			// effect on the next check.
			string? connectionString = _configuration.GetConnectionString("ConnectionStrings:AdminSecret");
			var optionsBuilder = new DbContextOptionsBuilder<ApplicationDbUserContext>();
			optionsBuilder.UseSqlServer(connectionString, sqlServerOptionsAction: sqlOptions =>
			{
				// Allows up to 5 retries with at most 10 seconds between them; null keeps the
				// provider's default list of transient error numbers.
				sqlOptions.EnableRetryOnFailure(5, TimeSpan.FromSeconds(10), null);
				// Compatibility level 140 limits the SQL that EF generates to what that server
				// level supports.
				sqlOptions.UseCompatibilityLevel(140);
			});
			using ApplicationDbUserContext userDbContext = new ApplicationDbUserContext(optionsBuilder.Options);
			// CanConnect reports reachability as true or false, and the using declaration disposes
			// the context when the method returns.
			return userDbContext.Database.CanConnect();
		}

		/// <summary>
		/// Stores every dependency in the matching field; derived controllers pass their services
		/// up through this constructor.
		/// </summary>
		public ApplicationStartUpControllerBase(IConfiguration configuration,IAuthService authService,IPasswordService passwordService, IResouceService resourceService, IHttpContextAccessor httpContextAccessor, IGeneratorService generatorService)
		{
			_configuration = configuration;
			_authService = authService;
			_passwordService = passwordService;
			_resourceService = resourceService;
			_httpContextAccessor = httpContextAccessor;
			_generatorService = generatorService;
		}
	}
}
