using Microsoft.AspNetCore.DataProtection;
using System.Data.Common;

namespace EvreNia.Core.Database;

public interface IConnectionStringBuilder
{
	/// <summary>
	/// Returns the connection string with the password put in.
	/// </summary>
	string Build(ConnectionStringParameters parameters);
}

/// <summary>
/// Takes the password as it is written in the settings.
/// </summary>
public class UnprotectedPasswordConnectionStringBuilder : IConnectionStringBuilder
{
	public virtual string Build(ConnectionStringParameters parameters)
	{
		DbConnectionStringBuilder builder = new() { ConnectionString = parameters.ConnectionString };
		builder["Password"] = PasswordOf(parameters);
		return builder.ConnectionString;
	}

	protected virtual string? PasswordOf(ConnectionStringParameters parameters) => parameters.Password;
}

/// <summary>
/// The password in the settings is protected with the application's data protection; it is
/// unprotected before it is put in.
/// </summary>
public class ProtectedPasswordConnectionStringBuilder : UnprotectedPasswordConnectionStringBuilder
{
	public const string DataProtectionPurpose = "EvreNia.Core.Database.ConnectionStringPassword";

	private readonly IDataProtector _protector;

	public ProtectedPasswordConnectionStringBuilder(IDataProtectionProvider dataProtectionProvider)
	{
		_protector = dataProtectionProvider.CreateProtector(DataProtectionPurpose);
	}

	protected override string? PasswordOf(ConnectionStringParameters parameters) => _protector.Unprotect(parameters.Password!);
}
