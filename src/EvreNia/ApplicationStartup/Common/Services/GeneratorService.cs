using Microsoft.Extensions.Configuration;

namespace EvreNia.ApplicationStartup.Common.Services;

public interface IGeneratorService
{
	string AdminSqlUserName();
	string AdminSqlUserCredentialName();
	string SecretSqlUserName();
	string SecretSqlUserCredentialName();
}

/// <summary>
/// The SQL user names and the names of their credentials in the secret store, all generated from
/// the ApplicationStartup:ApplicationName setting.
/// </summary>
public class GeneratorService : IGeneratorService
{
	private readonly IConfiguration _configuration;

	public GeneratorService(IConfiguration configuration)
	{
		_configuration = configuration;
	}

	private string ApplicationName => _configuration.GetValue<string>("ApplicationStartup:ApplicationName")!;

	public string AdminSqlUserName() => $"{ApplicationName}_admin";
	public string AdminSqlUserCredentialName() => $"{AdminSqlUserName()}_credential";
	public string SecretSqlUserName() => $"{ApplicationName}_secret";
	public string SecretSqlUserCredentialName() => $"{SecretSqlUserName()}_credential";
}
