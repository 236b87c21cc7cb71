/*
 * Helpers run the program in two ways: in this process, through a lazily built app whose services
 * the tests share, or as a child process started with dotnet on the built assembly. The module
 * initializer sets the environment and connection string before any test runs, so both ways see
 * them. Build applies extra environment settings for a single build and then puts the old values
 * back. ProgramProcess captures the child's standard output and polls it to know when the child
 * has started.
 */
using EvreNia.ApplicationStartup.Common.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvreNia.ApplicationStartup.Common.Tests;

/// <summary>
/// The tests run the program in Development on the evrenia_test database of scripts/postgres.sh:
/// in this process through the program's own builder, or as a child process through Main.
/// </summary>
public static class TestProgram
{
	/// <summary>
	/// Double underscores in environment variable names stand for configuration section separators,
	/// so this key sets the ConnectionString of the first entry under Database:ConnectionStrings.
	/// </summary>
	public const string ConnectionStringKey = "Database__ConnectionStrings__0__ConnectionString";
	public const string TestConnectionString = "Host=localhost;Port=5432;Database=evrenia_test;Username=evrenia";

	/// <summary>
	/// Runs once when the test assembly loads, before any test. ProcessStartInfo copies the current
	/// environment by default, so child processes inherit these values too.
	/// </summary>
	[ModuleInitializer]
	internal static void UseTestDatabase()
	{
		Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", "Development");
		Environment.SetEnvironmentVariable(ConnectionStringKey, TestConnectionString);
	}

	/// <summary>
	/// The app as the console start builds it, with the given environment settings for this build.
	/// </summary>
	public static WebApplication Build(bool applicationStartupTestInDevelopment = false, params (string Key, string? Value)[] settings)
	{
		// Saves the current values before overwriting them. A variable that was unset is saved as
		// null, and setting null again removes it.
		var saved = settings.Select(s => (s.Key, Value: Environment.GetEnvironmentVariable(s.Key))).ToArray();
		foreach (var (key, value) in settings)
		{
			Environment.SetEnvironmentVariable(key, value);
		}
		try
		{
			return ApplicationStartupWebApplicationBuilder<Program>.CreateWebApplicationBuilderForReadPasswordByConsole(AppContext.BaseDirectory, Path.Combine(AppContext.BaseDirectory, "appsettings.hosted.json"), applicationStartupTestInDevelopment).Build();
		}
		finally
		{
			// The finally block restores the saved values even when building throws, so one test's
			// settings do not leak into the next.
			foreach (var (key, value) in saved)
			{
				Environment.SetEnvironmentVariable(key, value);
			}
		}
	}

	/// <summary>
	/// Built on first use and shared by every test. Test parallelization is disabled, so the tests
	/// use it one at a time.
	/// </summary>
	private static readonly Lazy<WebApplication> App = new(() => Build());

	/// <summary>
	/// A password service of its own, with nothing in memory yet.
	/// </summary>
	public static PasswordService NewPasswordService(WebApplication? app = null) => ActivatorUtilities.CreateInstance<PasswordService>((app ?? App.Value).Services);

	public static T Service<T>() where T : notnull => App.Value.Services.GetRequiredService<T>();

	public static void ClearStore()
	{
		using SecretOwnerDbContext db = Service<IDbContextFactory<SecretOwnerDbContext>>().CreateDbContext();
		db.Database.EnsureCreated();
		// EnsureCreated runs first so that a fresh database has the table; ExecuteDelete then
		// removes every row in one statement without loading them.
		db.Secrets.ExecuteDelete();
	}

	public static string? Secret(string name)
	{
		using SecretOwnerDbContext db = Service<IDbContextFactory<SecretOwnerDbContext>>().CreateDbContext();
		// Find gives null for a name that is not stored, so a missing secret comes back as null.
		return db.Secrets.Find(name)?.Value;
	}

	/// <summary>
	/// A null hash counts as not verifying. SuccessRehashNeeded counts as verifying; only Failed
	/// does not.
	/// </summary>
	public static bool Verifies(string? hash, string password) => hash != null && new PasswordHasher<string>().VerifyHashedPassword("", hash, password) != PasswordVerificationResult.Failed;

	public static string Text(string resourceKey) => (string)new ResourceService().GetStaticResource(resourceKey);

	/// <summary>
	/// A text as the pages show it.
	/// </summary>
	public static string Html(string text) => HtmlEncoder.Default.Encode(text);
}

/// <summary>
/// The built program started through Main in a child process on a free loopback port.
/// </summary>
public sealed class ProgramProcess : IDisposable
{
	private readonly Process _process;
	private readonly StringBuilder _output = new();
	public HttpClient Client { get; }

	public ProgramProcess(params string[] args)
	{
		// Binding to port 0 lets the operating system pick a free port. The listener is stopped so
		// that the child can bind that port.
		TcpListener listener = new(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();

		// Standard input is redirected so tests can type passwords at the console; standard output
		// is redirected so it can be captured.
		ProcessStartInfo start = new("dotnet") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true };
		start.ArgumentList.Add(typeof(Program).Assembly.Location);
		args.ToList().ForEach(start.ArgumentList.Add);
		start.Environment["ASPNETCORE_URLS"] = $"http://127.0.0.1:{port}";
		_process = Process.Start(start)!;
		// Output events arrive on another thread, so every append and read locks the builder. The
		// handler is attached before reading begins.
		_process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
		_process.BeginOutputReadLine();
		// Redirects are not followed, so tests can check the redirect responses themselves.
		Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
	}

	public string Output { get { lock (_output) return _output.ToString(); } }

	public StreamWriter Input => _process.StandardInput;

	public async Task WaitForOutput(string text)
	{
		// Polls every 100 ms, up to 300 times (about 30 seconds). If the text never appears,
		// Assert.Contains fails and shows the output gathered so far.
		for (int i = 0; i < 300 && !Output.Contains(text); i++)
		{
			await Task.Delay(100);
		}
		Assert.Contains(text, Output);
	}

	/// <summary>
	/// Waits until the web page start answers.
	/// </summary>
	public async Task<ProgramProcess> Started()
	{
		await WaitForOutput("Application started");
		return this;
	}

	public int ExitCode()
	{
		// Fails the test if the child has not exited within 30 seconds.
		Assert.True(_process.WaitForExit(30000));
		return _process.ExitCode;
	}

	/// <summary>
	/// ToDictionary throws when two fields share a key.
	/// </summary>
	public Task<HttpResponseMessage> PostForm(string path, params (string Key, string Value)[] fields) =>
		Client.PostAsync(path, new FormUrlEncodedContent(fields.ToDictionary(f => f.Key, f => f.Value)));

	public void Dispose()
	{
		if (!_process.HasExited)
		{
			// Kills the whole process tree, then waits for the exit before the client is disposed.
			_process.Kill(entireProcessTree: true);
		}
		_process.WaitForExit();
		Client.Dispose();
	}
}
