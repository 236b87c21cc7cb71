/*
 * Covers the admin password page at /admin and, without a database, the eight-character rule of
 * SuperAdminInitializerService.
 */
using EvreNia.Core.Account;
using System.Net;
using Xunit;

namespace EvreNia.ApplicationStartup.Common.Tests;

public class SuperAdminTests
{
	public SuperAdminTests() => TestProgram.ClearStore();

	[Fact]
	public async Task AdminPasswordPage_RefusesAShortPasswordAndStoresTheHashOfAValidOne()
	{
		using ProgramProcess program = await new ProgramProcess().Started();

		string form = await program.Client.GetStringAsync("/admin");
		Assert.Contains(TestProgram.Html("Alkalmazás SuperAdmin jelszó beállítása"), form);
		// Split leaves one extra piece for each occurrence, so Single means the form has exactly
		// one password field.
		Assert.Single(form.Split("type=\"password\"").Skip(1));

		// "abc" has 3 characters, fewer than 8: the page answers 200 with the message and stores
		// no "admin" row.
		HttpResponseMessage refused = await program.PostForm("/admin/superAdminPassword", ("superAdminPassword", "abc"));
		Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
		Assert.Contains(TestProgram.Html("legalább 8 karakter"), await refused.Content.ReadAsStringAsync());
		Assert.Null(TestProgram.Secret("admin"));

		HttpResponseMessage accepted = await program.PostForm("/admin/superAdminPassword", ("superAdminPassword", "admin-password"));
		Assert.Equal("/", accepted.Headers.Location!.OriginalString);
		Assert.True(TestProgram.Verifies(TestProgram.Secret("admin"), "admin-password"));
		// The hash verifies only the exact password; one changed letter fails.
		Assert.False(TestProgram.Verifies(TestProgram.Secret("admin"), "admin-passwore"));
	}

	[Fact]
	public async Task PasswordRule_NeedsEightCharacters()
	{
		// A null factory is enough here, because ValidatePasswordAsync never opens a context.
		ISuperAdminInitializerService service = new SuperAdminInitializerService(null!);

		Assert.Equal((true, Array.Empty<string>()), await service.ValidatePasswordAsync("12345678"));
		var (isValid, errors) = await service.ValidatePasswordAsync("1234567");
		Assert.False(isValid);
		Assert.Single(errors);
	}
}
