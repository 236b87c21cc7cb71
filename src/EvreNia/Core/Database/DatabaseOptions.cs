using EvreNia.Core.EntityFramework;

namespace EvreNia.Core.Database;

/// <summary>
/// The "Database" section: the connections by name and the one the application uses.
/// </summary>
public class DatabaseOptions
{
	public string? DefaultConnectionStringName { get; set; }
	public List<ConnectionStringParameters>? ConnectionStrings { get; set; }
}

public class ConnectionStringParameters
{
	public string ConnectionStringName { get; set; } = string.Empty;
	public EfCoreProvider Provider { get; set; }
	/// <summary>
	/// The connection string without its password; the password is put in by an IConnectionStringBuilder.
	/// </summary>
	public string ConnectionString { get; set; } = string.Empty;
	public string? Password { get; set; }
}

public class DatabaseOptionsException : Exception
{
	public DatabaseOptionsException(string message) : base(message)
	{
	}
}
