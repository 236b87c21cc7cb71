/*
 * Starts the program in web mode and checks the owner password page, its redirects and the SignalR
 * hub. Other tests build the application in-process to check an unreachable store, bad database
 * settings and protected connection passwords. The constructor empties the store first, so no
 * "general" secret exists when a test begins.
 */
using EvreNia.Core.ApplicationError.Exceptions.ApplicationStartup;
using EvreNia.Core.Database;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using Xunit;

namespace EvreNia.ApplicationStartup.Common.Tests;

public class OwnerPasswordTests
{
	public OwnerPasswordTests() => TestProgram.ClearStore();

	[Fact]
	public async Task OwnerPasswordPage_StoresTheHashOfTheFirstPasswordAndRefusesAnother()
	{
		using ProgramProcess program = await new ProgramProcess().Started();

		Assert.Contains(TestProgram.Html(TestProgram.Text("IdentitySecretCA_SecretAdminPassword_Title")), await program.Client.GetStringAsync("/"));

		// The first password posted has nothing to verify against, so its hash is stored and the
		// page redirects to "/".
		HttpResponseMessage accepted = await program.PostForm("/ApplicationStartup/AskPassword", ("AppStartUserName", "owner"), ("AppStartPassword", "owner-password"));
		Assert.Equal(HttpStatusCode.Redirect, accepted.StatusCode);
		Assert.Equal("/", accepted.Headers.Location!.OriginalString);
		// The stored value must differ from the plain text and still verify against it.
		Assert.NotEqual("owner-password", TestProgram.Secret("general"));
		Assert.True(TestProgram.Verifies(TestProgram.Secret("general"), "owner-password"));

		// "/" reaches AskPassword through the empty route. A wrong password gives 200 with the
		// error instead of a redirect.
		HttpResponseMessage refused = await program.PostForm("/", ("AppStartUserName", "owner"), ("AppStartPassword", "another"));
		Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
		Assert.Contains(TestProgram.Html(TestProgram.Text("HibasSecretOwnerPasswordDetailed")), await refused.Content.ReadAsStringAsync());

		HttpResponseMessage unknown = await program.Client.GetAsync("/nosuch?x=1");
		// Both path and query go into ret: "/nosuch?x=1" becomes "%2Fnosuch%3Fx%3D1".
		Assert.Equal("/?ret=%2Fnosuch%3Fx%3D1", unknown.Headers.Location!.OriginalString);

		HttpResponseMessage negotiate = await program.Client.PostAsync("/applicationStartupHub/negotiate?negotiateVersion=1", null);
		// A SignalR negotiate answer carries a connectionId, which shows that the hub is mapped.
		Assert.Contains("connectionId", await negotiate.Content.ReadAsStringAsync());
	}

	[Fact]
	public async Task WebPage_BehindATlsProxyAndWithoutASessionCookieName_ServesTheOwnerPage()
	{
		// The settings file is written beside the test binaries for the started program and
		// deleted in finally, so later tests do not read it.
		string hostedSettings = Path.Combine(AppContext.BaseDirectory, "appsettings.hosted.json");
		File.WriteAllText(hostedSettings, """{ "SetForwardedScheme": "true", "HTTPS_PORT": "443", "ApplicationStartup": { "SessionCookieName": null } }""");
		try
		{
			using ProgramProcess program = await new ProgramProcess().Started();

			Assert.Equal(HttpStatusCode.OK, (await program.Client.GetAsync("/")).StatusCode);
		}
		finally
		{
			File.Delete(hostedSettings);
		}
	}

	[Fact]
	public void UnreachableStore_IsReportedAsNotStarted()
	{
		// Nothing listens on port 1, so opening the store fails with a DbException.
		using var app = TestProgram.Build(settings: (TestProgram.ConnectionStringKey, "Host=127.0.0.1;Port=1;Database=evrenia_test;Username=evrenia"));
		var passwordService = TestProgram.NewPasswordService(app);
		passwordService.SetSecretOwnerPassword("owner-password");

		// UseStore wraps that DbException as OwnerAppNotStartedException.
		Assert.Throws<OwnerAppNotStartedException>(() => passwordService.CreateApplicationSecret("general"));
	}

	[Fact]
	public void DatabaseSettings_WithoutConnectionsOrWithAnUnknownDefaultName_StopTheBuild()
	{
		string current = Directory.GetCurrentDirectory();
		// The build runs from an empty temporary directory, so no file in the usual working
		// directory can supply a connection; finally restores the directory.
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		try
		{
			Assert.Throws<DatabaseOptionsException>(() => TestProgram.Build(settings: (TestProgram.ConnectionStringKey, null)));
		}
		finally
		{
			Directory.SetCurrentDirectory(current);
		}
		// A default name that matches no connection fails with InvalidOperationException, not
		// DatabaseOptionsException.
		Assert.Throws<InvalidOperationException>(() => TestProgram.Build(settings: ("Database__DefaultConnectionStringName", "nosuch")));
	}

	[Fact]
	public void ProtectedPassword_IsUnprotectedIntoTheConnectionString()
	{
		using var app = TestProgram.Build(applicationStartupTestInDevelopment: true);
		// The protector has to use the builder's own purpose; under any other purpose, Unprotect
		// would reject the value.
		var protector = app.Services.GetRequiredService<IDataProtectionProvider>().CreateProtector(ProtectedPasswordConnectionStringBuilder.DataProtectionPurpose);
		var parameters = new ConnectionStringParameters { ConnectionString = "Host=localhost", Password = protector.Protect("db-password") };

		// Build unprotects "db-password" and appends it as the Password key after
		// "Host=localhost".
		Assert.EndsWith(";Password=db-password", app.Services.GetRequiredService<IConnectionStringBuilder>().Build(parameters));
	}
}
