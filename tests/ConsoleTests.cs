/*
 * Starts the program as a child process in console mode and types owner passwords on its standard
 * input. The tests check that a first password is stored only as a hash, that a wrong one is
 * reported and asked for again, and that closed input ends the process with a non-zero exit code.
 */
using Xunit;

namespace EvreNia.ApplicationStartup.Common.Tests;

public class ConsoleTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test starts with an empty store.
	/// </summary>
	public ConsoleTests() => TestProgram.ClearStore();

	[Fact]
	public async Task Console_ServesTheInProgressPageAndAsksAgainUntilTheStoredPassword()
	{
		var passwordService = TestProgram.NewPasswordService();
		passwordService.SetSecretOwnerPassword("owner-password");
		passwordService.CreateApplicationSecret("general");
		using ProgramProcess program = new("console");
		// Waits for the password prompt before touching the web side.
		await program.WaitForOutput(TestProgram.Text("IdentitySecretCA_SecretAdminPassword_Title"));

		Assert.Contains(TestProgram.Html("Alkalmazás beállítás folyamatban"), await program.Client.GetStringAsync("/"));
		// An unknown path is redirected to the start page, with the path URL-encoded in ret: "/x"
		// becomes "%2Fx".
		Assert.Equal("/?ret=%2Fx", (await program.Client.GetAsync("/x")).Headers.Location!.OriginalString);

		program.Input.WriteLine("wrong-password");
		program.Input.Flush();
		// After a wrong password the process prints the error and keeps reading; only the stored
		// password ends it with code 0.
		await program.WaitForOutput(TestProgram.Text("HibasSecretOwnerPasswordDetailed"));
		program.Input.WriteLine("owner-password");
		program.Input.Flush();
		Assert.Equal(0, program.ExitCode());
	}

	[Fact]
	public void Console_StoresTheHashOfTheFirstPassword()
	{
		using ProgramProcess program = new("console");

		program.Input.WriteLine("first-password");
		program.Input.Flush();

		Assert.Equal(0, program.ExitCode());
		Assert.NotEqual("first-password", TestProgram.Secret("general"));
		Assert.True(TestProgram.Verifies(TestProgram.Secret("general"), "first-password"));
	}

	[Fact]
	public void Console_EndOfInput_EndsWithAnError()
	{
		using ProgramProcess program = new("console");

		program.Input.Close();

		Assert.NotEqual(0, program.ExitCode());
	}
}
