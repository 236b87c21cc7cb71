/*
 * Runs the SQL setup step of startup. AskSqlPasswords shows a form for two SQL logins, admin and
 * secret, whose names come from the generator service. AskSqlInit tests a connection to master
 * with each posted password. It then stores the admin password, creates the "sqlAdmin" secret,
 * renews the password service and stores the secret password. Next, as the secret user, it runs an
 * optional configured drop script and applies EF migrations, renews again and shows the page with
 * both users. Failures in validation, in the connection tests or while creating the secret return
 * to the form with ViewData["Errors"].
 */
using EvreNia.ApplicationStartup.Common.Models;
using EvreNia.ApplicationStartup.Common.Services;
using EvreNia.ApplicationStartup.Common.Services.Models;
using EvreNia.Core.ApplicationError.Exceptions.ApplicationStartup;
using EvreNia.Core.ApplicationService.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace EvreNia.ApplicationStartup.Common.Controllers
{
	public partial class SqlSecretOwnerLoginControllerBase : SecretOwnerLoginControllerBase
	{
		/// <summary>
		/// Hides the inherited field of the same name; this constructor sets this one, and the base
		/// constructor sets the inherited one, to the same instance.
		/// </summary>
		protected IGeneratorService _generatorService;
		/// <summary>
		/// Builds a new model on every read, so the user names always come straight from the
		/// generator service.
		/// </summary>
		private SqlInitViewModel SqlInitViewModel
		{
			get
			{
				var viewModel = new SqlInitViewModel();
				viewModel.Title = (string)this._resourceService.GetStaticResource("IdentitySecretCA_SqlInitialization_Passwords_Title");
				viewModel.Description = (string)this._resourceService.GetStaticResource("IdentitySecretCA_SqlInitialization_Passwords_Description");
				// Action is the URL the form posts to.
				viewModel.Action = "/SqlSecretOwnerLogin/SqlInit";

				viewModel.Users.Add(new SqlInitViewModelUser()
				{
					CredentialName = this._generatorService.AdminSqlUserCredentialName(),
					UserName= this._generatorService.AdminSqlUserName(), 
					UserType ="admin",
				});

				viewModel.Users.Add(new SqlInitViewModelUser()
				{
					CredentialName = this._generatorService.SecretSqlUserCredentialName(),
					UserName = this._generatorService.SecretSqlUserName(),
					UserType = "secret",
				});

				return viewModel;
			}
		}
		/// <summary>
		/// Opens a throwaway context only to test the connection, with up to 3 retries at most 5
		/// seconds apart. It turns InvalidOperationException or SqlException into false, so callers
		/// get a plain yes or no.
		/// </summary>
		private bool TestSqlConnection(string connectionString)
		{
			var optionsBuilder = new DbContextOptionsBuilder<ApplicationDbContext>();
			optionsBuilder.UseSqlServer(connectionString, sqlServerOptionsAction: sqlOptions =>
			{
				sqlOptions.EnableRetryOnFailure(
				maxRetryCount: 3,
				maxRetryDelay: TimeSpan.FromSeconds(5),
				errorNumbersToAdd: null);
				sqlOptions.UseCompatibilityLevel(140);
			});
			using var db = new ApplicationDbContext(optionsBuilder.Options);
			try
			{
				return db.Database.CanConnect();
			}
			catch (InvalidOperationException)
			{
				return false;
			}
			catch (SqlException)
			{
				return false;
			}
		}
		public IActionResult AskSqlPasswords()
		{
			// Any ViewData["Errors"] the caller set before this call is still rendered with the
			// fresh form model.
			return View("~/Views/SecretOwnerLogin/sqlinit.cshtml", this.SqlInitViewModel);
		}
		/// <summary>
		/// Nothing is stored in the password service until both connection tests pass, and each
		/// test failure adds its own error so both can show at once.
		/// </summary>
		public IActionResult? AskSqlInit([FromBody] Microsoft.AspNetCore.Http.IFormCollection postValues = null)
		{
			List<string> errors = new List<string>();
			this.AppLogger.LogInformation("AskSqlInit started");
			string? sqlServerAddress = this._configuration.GetConnectionString("ConnectionStrings:AdminSqlSecretServerAddress");
			// A missing form field gives an empty StringValues whose string is "", so a missing or
			// whitespace-only password ends up as "" after Trim.
			string adminPassword = postValues["password_admin"].ToString().Trim();
			string secretPassword = postValues["password_secret"].ToString().Trim();

			this.AppLogger.LogInformation("postValues read");
			string sqlAdminPasswordName = this._generatorService.AdminSqlUserCredentialName();
			string sqlAdminUsername = this._generatorService.AdminSqlUserName();

			string sqlSecretPasswordName = this._generatorService.SecretSqlUserCredentialName();
			string sqlSecretUserName=this._generatorService.SecretSqlUserName();

			this.AppLogger.LogInformation($"Sql admin username {sqlAdminUsername}");
			this.AppLogger.LogInformation($"Sql secret username {sqlSecretUserName}");

			// Only the lengths of the passwords are logged, never their values.
			this.AppLogger.LogInformation($"Admin password length {(adminPassword==null?"NULL":adminPassword.Length.ToString())}");
			this.AppLogger.LogInformation($"Secret password length {(secretPassword==null?"NULL":secretPassword.Length.ToString())}");


			// For example, "   " trims to length 0 and returns the form with the missing-password
			// message before any connection attempt.
			if (adminPassword == null || secretPassword == null || adminPassword.Trim().Length==0 || secretPassword.Trim().Length==0)
			{
				string errorMessage = (string)this._resourceService.GetStaticResource("IdentitySecretCA_SqlAuthentication_MissingPassword");
				this.AppLogger.LogInformation($"{errorMessage}");
				errors.Add(errorMessage);
				ViewData["Errors"] = errors.ToArray();
				return AskSqlPasswords();
			}
			this.AppLogger.LogInformation("Both passwords are ok");
			// Both connection strings target the master catalog on the configured server; a null
			// address or user name becomes an empty string.
			string connectionStringAdmin = new SqlConnectionStringBuilder { DataSource = sqlServerAddress ?? "", InitialCatalog = "master", UserID = sqlAdminUsername ?? "", Password = adminPassword }.ConnectionString;
			string connectionStringSecret = new SqlConnectionStringBuilder { DataSource = sqlServerAddress ?? "", InitialCatalog = "master", UserID = sqlSecretUserName ?? "", Password = secretPassword }.ConnectionString;

			// The secret connection is tested even when the admin test fails.
			if (!TestSqlConnection(connectionStringAdmin)) {
				errors.Add((string)this._resourceService.GetStaticResource("Impossible to connect Server: "+sqlServerAddress+" with user: "+ sqlAdminUsername));
			}
			else
			{
				this.AppLogger.LogInformation("Admin connection OK");

			}
			if (!TestSqlConnection(connectionStringSecret))
			{
				errors.Add((string)this._resourceService.GetStaticResource("Impossible to connect Server: " + sqlServerAddress + " with user: " + sqlSecretUserName));
			}
			else
			{
				this.AppLogger.LogInformation("Secret connection OK");
			}

			if (errors.Count > 0) { 
				ViewData["Errors"] = errors.ToArray();
				return AskSqlPasswords();
			}


			try
			{
				this.AppLogger.LogDebug("Setting SecretAdmin password ");

				// The admin password is stored under the admin credential name, and the "sqlAdmin"
				// secret is created right after it.
				this._passwordService.SetSecretSqlUserPassword(this._generatorService.AdminSqlUserCredentialName(), adminPassword);
				this.AppLogger.LogDebug("Secret admin password set");
				// Each of the two exceptions caught below returns the form with a single error
				// message.
				this._passwordService.CreateApplicationSecret("sqlAdmin");
			}
			catch (CredentialAdminSecretSetFailedException)
			{
				string? errorMessage = (string?)this._resourceService.GetStaticResource("HibasSecretSqlUserPasswordDetailed");
				ViewData["Errors"] = new string?[] { errorMessage };
				return AskSqlPasswords();
			}
			catch (OwnerAppNotStartedException)
			{
				string? errorMessage = (string?)this._resourceService.GetStaticResource("NincsElinditvaAppformacoreInit");
				ViewData["Errors"] = new string?[] { errorMessage };
				return AskSqlPasswords();
			}

			// Renew runs between storing the admin password and the secret password, and again
			// after the schema work.
			this._passwordService.Renew();

			this.AppLogger.LogDebug("Setting Secret user password");
			// This call and the schema work below sit outside any try, so their exceptions leave
			// this method.
			this._passwordService.SetSecretSqlUserPassword(this._generatorService.SecretSqlUserCredentialName(), secretPassword);
			this.AppLogger.LogDebug("Secret user password set");


			// The result model lists both users with CanLogin false; Title, Description and Action
			// stay unset, unlike the form model.
			var model = new EvreNia.ApplicationStartup.Common.Models.SqlInitViewModel();

			model.Users.Add(new SqlInitViewModelUser()
			{
				CredentialName = sqlAdminPasswordName,
				UserName = sqlAdminUsername,
				UserType = "admin",
				CanLogin = false,
				LoginErrorMessage = null
			});

			model.Users.Add(new SqlInitViewModelUser()
			{
				CredentialName = sqlSecretPasswordName,
				UserName = sqlSecretUserName,
				UserType = "secret",
				CanLogin = false,
				LoginErrorMessage = null
			});

			// Copies the secret user's connection string and turns pooling off, so connections
			// opened below close at the server when released.
			var connectionStringBuilder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(connectionStringSecret);
			connectionStringBuilder.MaxPoolSize = 5;
			connectionStringBuilder.Pooling = false;
			connectionStringBuilder.MinPoolSize = 0;
			// The drop script is optional and runs only when the configured value is non-empty.
			string? dropSecretSql= this._configuration.GetConnectionString("ConnectionStrings:DropSecretUserSql");
			var optionsForDelete = new DbContextOptionsBuilder<ApplicationDbContext>();
			optionsForDelete.UseSqlServer(connectionStringBuilder.ConnectionString, sqlServerOptionsAction: sqlOptions =>
			{
				sqlOptions.EnableRetryOnFailure(5, TimeSpan.FromSeconds(10), null);
				sqlOptions.UseCompatibilityLevel(140);
			});
			using var dbForDelete = new ApplicationDbContext(optionsForDelete.Options, true);
			if (!string.IsNullOrEmpty(dropSecretSql))
			{
				// Runs as the secret user against the database in the connection string, which is
				// master here.
				dbForDelete.Database.ExecuteSqlRaw(dropSecretSql);
			}
			// Closes the connection before the migration context opens its own.
			dbForDelete.Database.CloseConnection();

			var optionsForCreate = new DbContextOptionsBuilder<ApplicationDbContext>();
			// Unlike the drop context, this context has no retry strategy, so a transient failure
			// during migration is not retried.
			optionsForCreate.UseSqlServer(connectionStringBuilder.ConnectionString, sqlServerOptionsAction: sqlOptions =>
			{
				sqlOptions.UseCompatibilityLevel(140);
			});
			using var dbForCreate = new ApplicationDbContext(optionsForCreate.Options, true);
			// Migrate applies all pending EF migrations to the database named in the connection
			// string.
			dbForCreate.Database.Migrate();
			dbForCreate.Database.CloseConnection();	

			
			
			this._passwordService.Renew();
			return View("~/Views/SecretOwnerLogin/sqlinit.cshtml", model);
		}

		/// <summary>
		/// _passwordService is assigned again to the same inherited field that the base constructor
		/// has already set.
		/// </summary>
		public SqlSecretOwnerLoginControllerBase(IConfiguration configuration, IHostApplicationLifetime lifetime, IHostEnvironment environment, IAuthService authService, IPasswordService passwordService, IResouceService resourceService, IHttpContextAccessor httpContextAccessor, IGeneratorService generatorService) : base(configuration, lifetime, environment, authService, passwordService, resourceService, httpContextAccessor, generatorService)
		{
			_passwordService = passwordService;
			_generatorService = generatorService;
		}
	}
}
