/*
 * Lists the database providers that a configured connection can name.
 */
namespace EvreNia.Core.EntityFramework;

public enum EfCoreProvider
{
	Npgsql,
	SqlServer
}
