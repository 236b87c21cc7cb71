/*
 * Holds the ConnectionStringParameters it is constructed with and hands that same object out
 * through the interface.
 */
namespace EvreNia.Core.Database;

/// <summary>
/// Hands on the parameters of the default connection.
/// </summary>
public interface IConnectionStringParametersProvider
{
	ConnectionStringParameters ConnectionStringParameters { get; }
}

public class ConnectionStringParametersProvider : IConnectionStringParametersProvider
{
	public ConnectionStringParametersProvider(ConnectionStringParameters connectionStringParameters)
	{
		ConnectionStringParameters = connectionStringParameters;
	}

	/// <summary>
	/// Get-only, so it is assigned once in the constructor and cannot be replaced later.
	/// </summary>
	public ConnectionStringParameters ConnectionStringParameters { get; }
}
