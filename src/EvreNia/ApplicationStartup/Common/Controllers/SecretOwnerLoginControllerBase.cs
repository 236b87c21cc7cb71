/*
 * Processes credentials posted during startup. It stores the secret owner or SQL user password
 * through the password service and asks it to create the matching application secret. On success
 * it redirects to the site root. On a known exception it re-renders a prompt with a resource error
 * message, using the base helpers. The ServiceFilter attribute makes MVC resolve the startup
 * redirect middleware type from dependency injection and run it as a filter for this controller.
 */
using EvreNia.Ldap.Services;
using EvreNia.ApplicationStartup.Common.Services;
using EvreNia.ApplicationStartup.Common.Services.Models;
using EvreNia.Core.ApplicationError.Exceptions.ApplicationStartup;
using EvreNia.Core.ApplicationService.Auth;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace EvreNia.ApplicationStartup.Common.Controllers
{
	[ServiceFilter(typeof(EvreNia.ApplicationStartup.Common.Middlewares.ApplicationStartUpRedirectMiddleware))]
	public partial class SecretOwnerLoginControllerBase : ApplicationStartUpControllerBase
	{	
		/// <summary>
		/// Overloads the base AskPasswordInit(string?) by parameter type, so the base. calls below
		/// pick the error-page overload explicitly.
		/// </summary>
		protected IActionResult AskPasswordInit([FromBody] EvreNia.ApplicationStartup.Common.Models.SecretPasswordModel appInitPasswordModel = null)
		{
			// The password is stored before the try, so exceptions raised while storing it are not
			// turned into an error page here.
			this._passwordService.SetSecretOwnerPassword(appInitPasswordModel.AppStartPassword);
			try
			{
				// Creating the "general" secret is where a wrong owner password or a non-started
				// owner application shows up as an exception.
				this._passwordService.CreateApplicationSecret("general");
				// Only when IsAlreadyRunning is true is the secret admin also logged in with the
				// posted name and password before the redirect.
				if (this.IsAlreadyRunning)
				{
					this._authService.SecretAdminLogin(appInitPasswordModel.AppStartUserName, appInitPasswordModel.AppStartPassword);
				}
				return this.Redirect("/");
			}
			catch (OwnerPasswordWrongException)
			{
				string? errorMessage = (string?)this._resourceService.GetStaticResource("HibasSecretOwnerPasswordDetailed");
				// Shows the password prompt again with one error message.
				return base.AskPasswordInit(errorMessage);
			}
			catch (OwnerAppNotStartedException)
			{
				string? errorMessage = (string?)this._resourceService.GetStaticResource("NincsElinditvaAppformacoreInit");
				return base.AskPasswordInit(errorMessage);
			}
		}
		protected IActionResult AskSqlUserPasswordInit([FromBody] SecretSqlUserModel appInitSqlPasswordModel = null)
		{
			this._passwordService.SetSecretSqlUserPassword(appInitSqlPasswordModel.SqlAppStartUserName, appInitSqlPasswordModel.SqlAppStartPassword);
			try
			{
				// Unlike the owner flow, the SQL flow creates the "sqlAdmin" secret and never logs
				// anyone in.
				this._passwordService.CreateApplicationSecret("sqlAdmin");
				return this.Redirect("/");
			}
			catch (CredentialAdminSecretSetFailedException)
			{
				string? errorMessage = (string?)this._resourceService.GetStaticResource("HibasSecretSqlUserPasswordDetailed");
				return base.AskSqlUserPasswordInit(errorMessage);
			}
			catch (OwnerAppNotStartedException)
			{
				string? errorMessage = (string?)this._resourceService.GetStaticResource("NincsElinditvaAppformacoreInit");
				// This case returns to the secret owner password page, not the SQL prompt.
				return base.AskPasswordInit(errorMessage);
			}
		}
		protected IActionResult AskInitializaSqlUserPassword([FromBody] EvreNia.Ldap.Models.AppAdminLoginModel postValue=null)
		{
			// The SQL user name comes from configuration; only the password is taken from the
			// posted model.
			string? sqlUserName = this._configuration.GetConnectionString("ConnectionStrings:AdminSecretName");
			if (this.HttpContext.Features.Get<IHttpBodyControlFeature>() is IHttpBodyControlFeature bodyControlFeature)
			{
				// Lets this request read and write its body synchronously; the server disallows
				// that by default.
				bodyControlFeature.AllowSynchronousIO = true;
			}
			try
			{
				_passwordService.SetSecretSqlUserPassword(sqlUserName, postValue.AppStartPassword);
				return this.Redirect("/");
			}
			catch (SqlException)
			{
				string? errorMessage = (string?)this._resourceService.GetStaticResource("SqlAdminJelszoHelytelenDetailed");
				return base.AskSqlUserPasswordInit(errorMessage);
			}
			
		}




		/// <summary>
		/// Accepts lifetime and environment to match derived constructors but passes only the
		/// services on to the base.
		/// </summary>
		public SecretOwnerLoginControllerBase(IConfiguration configuration, IHostApplicationLifetime lifetime, IHostEnvironment environment, IAuthService authService, IPasswordService passwordService, IResouceService resourceService, IHttpContextAccessor httpContextAccessor, IGeneratorService generatorService) : base(configuration, authService, passwordService, resourceService, httpContextAccessor, generatorService)
		{
		}
	}
}
