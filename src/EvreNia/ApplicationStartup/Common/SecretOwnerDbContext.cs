/*
 * EF Core context over a single table of named secrets. The startup builder creates it through a
 * context factory. Its static AssemblyNames map gives the migrations assembly for each provider.
 */
using EvreNia.Core.EntityFramework;
using EvreNia.Core.EntityConfigurations;
using EvreNia.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace EvreNia.ApplicationStartup.Common;

public class SecretOwnerDbContext : DbContext, ISecretOwnerDbContext
{
	public const string NpgsqlMigrationsAssemblyName = "EvreNia.ApplicationDb.Npgsql";
	public const string SqlServerMigrationsAssemblyName = "EvreNia.ApplicationDb.SqlServer";

	/// <summary>
	/// Only Npgsql and SqlServer have entries, and a lookup for any other provider throws.
	/// </summary>
	public static Dictionary<EfCoreProvider, string> AssemblyNames { get; set; } = new()
	{
		{EfCoreProvider.Npgsql, NpgsqlMigrationsAssemblyName},
		{EfCoreProvider.SqlServer, SqlServerMigrationsAssemblyName}
	};

	public SecretOwnerDbContext(DbContextOptions<SecretOwnerDbContext> options) : base(options)
	{

	}

	public DbSet<SecretOwnerSecret> Secrets { get; set; }

	/// <summary>
	/// Stores the secret under its name, in place of an earlier one.
	/// </summary>
	public void SaveSecret(string name, string value)
	{
		// Find looks the name up as the key, checking tracked entities before querying the
		// database.
		SecretOwnerSecret? secret = Secrets.Find(name);
		if (secret == null)
		{
			Secrets.Add(new SecretOwnerSecret { Name = name, Value = value });
		}
		else
		{
			secret.Value = value;
		}
		// Each call commits right away, whether it inserted a new secret or updated an existing
		// one.
		SaveChanges();
	}

	protected override void OnModelCreating(ModelBuilder builder)
	{
		base.OnModelCreating(builder);
		// Applies the mapping for the secrets table after the base model setup.
		builder.ApplyConfiguration(new SecretOwnerSecretConfiguration());
	}
}
