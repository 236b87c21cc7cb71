using Microsoft.EntityFrameworkCore;

namespace EvreNia.ApplicationStartup.Common;

/// <summary>
/// The application's SQL Server database, as the SQL set-up connects to and migrates it.
/// </summary>
public class ApplicationDbContext : DbContext
{
	public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
	{
	}

	/// <summary>
	/// Opened by the SQL set-up as the secret SQL user.
	/// </summary>
	public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options, bool secretUser) : base(options)
	{
	}
}

/// <summary>
/// The application's SQL Server database as the admin SQL user sees it.
/// </summary>
public class ApplicationDbUserContext : DbContext
{
	public ApplicationDbUserContext(DbContextOptions<ApplicationDbUserContext> options) : base(options)
	{
	}
}
