using EvreNia.ApplicationStartup.Common;
using Microsoft.EntityFrameworkCore;

namespace EvreNia.Database;

public interface IApplicationDatabaseConnectionStateService
{
	/// <summary>
	/// True once the SQL set-up is done: the secret store holds the "sqlAdmin" secret.
	/// </summary>
	bool IsSqlSetupDone();
}

public class ApplicationDatabaseConnectionStateService : IApplicationDatabaseConnectionStateService
{
	private readonly IDbContextFactory<SecretOwnerDbContext> _dbContextFactory;

	public ApplicationDatabaseConnectionStateService(IDbContextFactory<SecretOwnerDbContext> dbContextFactory)
	{
		_dbContextFactory = dbContextFactory;
	}

	public bool IsSqlSetupDone()
	{
		using SecretOwnerDbContext db = _dbContextFactory.CreateDbContext();
		db.Database.EnsureCreated();
		return db.Secrets.Any(s => s.Name == "sqlAdmin");
	}
}
