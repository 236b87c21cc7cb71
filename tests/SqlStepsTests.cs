/*
 * Drives the SQL set-up against a started program and also through PasswordService directly. The
 * order matters: the owner password comes first, then a SQL user. Storing "sqlAdmin" marks the
 * set-up done, and after that the SQL routes redirect to "/". Stored credentials are read back
 * with a protector of PasswordService's purpose. Each test starts from an emptied store.
 */
using EvreNia.ApplicationStartup.Common.Services;
using EvreNia.Core.ApplicationError.Exceptions.ApplicationStartup;
using Microsoft.AspNetCore.DataProtection;
using System.Net;
using System.Net.Http.Json;
using Xunit;

namespace EvreNia.ApplicationStartup.Common.Tests;

/// <summary>
/// No SQL Server listens here: the SQL set-up runs up to its failed connection tests.
/// </summary>
public class SqlStepsTests
{
	/// <summary>
	/// This protector is built once for the class. It shares the program's application name and
	/// default key folder, so it can unprotect what the program's process protected.
	/// </summary>
	private static readonly IDataProtector Protector = TestProgram.Service<IDataProtectionProvider>().CreateProtector(PasswordService.DataProtectionPurpose);

	public SqlStepsTests() => TestProgram.ClearStore();

	[Fact]
	public async Task SqlUserPassword_IsStoredProtectedUnderTheConfiguredName()
	{
		using ProgramProcess program = await new ProgramProcess().Started();
		// Signs the owner in first, as the SqlUser step below shows it is required.
		await program.PostForm("/", ("AppStartUserName", "owner"), ("AppStartPassword", "owner-password"));

		HttpResponseMessage response = await program.PostForm("/ApplicationStartup/AskSqlUserPassword", ("SqlPassword", "sql-password"));

		Assert.Equal("/", response.Headers.Location!.OriginalString);
		// "evrenia_sqluser_credential" is the name the test settings give this credential.
		string stored = TestProgram.Secret("evrenia_sqluser_credential")!;
		Assert.NotEqual("sql-password", stored);
		// The stored value is not the plain password but unprotects back to it.
		Assert.Equal("sql-password", Protector.Unprotect(stored));
	}

	[Fact]
	public async Task SqlUser_NeedsTheOwnerThenMarksTheSetUpDone()
	{
		using ProgramProcess program = await new ProgramProcess().Started();
		var sqlUser = new { SqlAppStartUserName = "sql-credential", SqlAppStartPassword = "sql-password" };

		// Without an owner sign-in the SQL user is refused, the form is shown again, and no
		// "sqlAdmin" row is written.
		HttpResponseMessage refused = await program.Client.PostAsJsonAsync("/ApplicationStartup/SqlUser", sqlUser);
		string refusedPage = await refused.Content.ReadAsStringAsync();
		Assert.Contains(TestProgram.Html(TestProgram.Text("HibasSecretSqlUserPasswordDetailed")), refusedPage);
		Assert.Contains("action=\"/ApplicationStartup/AskSqlUserPassword\"", refusedPage);
		Assert.Null(TestProgram.Secret("sqlAdmin"));

		// The owner sign-in redirects; after it, the same JSON body is accepted and "sqlAdmin" is
		// stored.
		Assert.Equal(HttpStatusCode.Redirect, (await program.PostForm("/", ("AppStartUserName", "owner"), ("AppStartPassword", "owner-password"))).StatusCode);
		HttpResponseMessage accepted = await program.Client.PostAsJsonAsync("/ApplicationStartup/SqlUser", sqlUser);
		Assert.Equal("/", accepted.Headers.Location!.OriginalString);
		Assert.NotNull(TestProgram.Secret("sqlAdmin"));

		// IsSqlSetupDone now finds "sqlAdmin", so the SQL init page redirects to "/".
		HttpResponseMessage redirected = await program.Client.GetAsync("/SqlSecretOwnerLogin/SqlInit");
		Assert.Equal("/", redirected.Headers.Location!.OriginalString);
	}

	[Fact]
	public async Task SqlInitPage_ListsBothGeneratedUsers()
	{
		using ProgramProcess program = await new ProgramProcess().Started();

		string page = await program.Client.GetStringAsync("/SqlSecretOwnerLogin/SqlInit");

		// The expected names follow GeneratorService's pattern with the application name evrenia,
		// each with its own password field.
		Assert.Contains("<strong>evrenia_admin</strong>", page);
		Assert.Contains("<strong>evrenia_secret</strong>", page);
		Assert.Contains("name=\"password_admin\"", page);
		Assert.Contains("name=\"password_secret\"", page);
	}

	[Fact]
	public async Task SqlInit_WithAMissingPasswordOrNoServer_ShowsTheFormAgain()
	{
		using ProgramProcess program = await new ProgramProcess().Started();

		// A password of only a space counts as missing, and the form comes back with the
		// MissingPassword text.
		HttpResponseMessage missing = await program.PostForm("/SqlSecretOwnerLogin/SqlInit", ("password_admin", "admin-password"), ("password_secret", " "));
		string missingPage = await missing.Content.ReadAsStringAsync();
		Assert.Contains("name=\"password_secret\"", missingPage);
		Assert.Contains(TestProgram.Html(TestProgram.Text("IdentitySecretCA_SqlAuthentication_MissingPassword")), missingPage);

		// With both passwords given, the program logs that they are accepted and then fails its
		// connection test to localhost,1433. It answers 200 with the error and stores no admin
		// credential.
		HttpResponseMessage noServer = await program.PostForm("/SqlSecretOwnerLogin/SqlInit", ("password_admin", "admin-password"), ("password_secret", "secret-password"));
		Assert.Equal(HttpStatusCode.OK, noServer.StatusCode);
		string noServerPage = await noServer.Content.ReadAsStringAsync();
		Assert.Contains("name=\"password_secret\"", noServerPage);
		Assert.Contains(TestProgram.Html("Impossible to connect Server: localhost,1433 with user: evrenia_secret"), noServerPage);
		Assert.Contains("Both passwords are ok", program.Output);
		Assert.Null(TestProgram.Secret("evrenia_admin_credential"));
	}

	[Fact]
	public async Task StatusPage_WithoutSqlServer_ShowsInProgress()
	{
		using ProgramProcess program = await new ProgramProcess().Started();

		string page = await program.Client.GetStringAsync("/ApplicationStartup");

		// GET /ApplicationStartup reaches Index, which shows the initialization title when no SQL
		// Server is reachable.
		Assert.Contains(TestProgram.Html(TestProgram.Text("ApplicationStartUpInitialization_Title")), page);
	}

	[Fact]
	public void SqlAdmin_NeedsTheOwnerVerifiedAndASqlUserPassword()
	{
		PasswordService passwordService = TestProgram.NewPasswordService();
		passwordService.SetSecretOwnerPassword("owner-password");
		passwordService.CreateApplicationSecret("general");

		// Even after "general" has verified the owner, "sqlAdmin" throws while no SQL user
		// password is set.
		Assert.Throws<CredentialAdminSecretSetFailedException>(() => passwordService.CreateApplicationSecret("sqlAdmin"));
		passwordService.SetSecretSqlUserPassword("sql-credential", "sql-password");
		passwordService.CreateApplicationSecret("sqlAdmin");
		// The "sqlAdmin" value is the credential name from SetSecretSqlUserPassword, not a
		// password.
		Assert.Equal("sql-credential", TestProgram.Secret("sqlAdmin"));
	}

	[Fact]
	public void Renew_ProtectsEachCredentialAgainWithTheSamePassword()
	{
		PasswordService passwordService = TestProgram.NewPasswordService();
		passwordService.SetSecretSqlUserPassword("first-credential", "first-password");
		passwordService.SetSecretSqlUserPassword("second-credential", "second-password");
		// The values are captured before Renew so the test can compare them after it.
		string first = TestProgram.Secret("first-credential")!, second = TestProgram.Secret("second-credential")!;

		// Protect gives a new ciphertext on each call, so each value changes while unprotecting to
		// the same password.
		passwordService.Renew();

		Assert.NotEqual(first, TestProgram.Secret("first-credential"));
		Assert.NotEqual(second, TestProgram.Secret("second-credential"));
		Assert.Equal("first-password", Protector.Unprotect(TestProgram.Secret("first-credential")!));
		Assert.Equal("second-password", Protector.Unprotect(TestProgram.Secret("second-credential")!));
	}
}
