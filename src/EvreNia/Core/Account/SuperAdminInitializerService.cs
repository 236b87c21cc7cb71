/*
 * Checks and stores the super admin password. ValidatePasswordAsync only checks the length and
 * needs no database. InitializeSuperAdminAsync opens its own context and saves the hash under
 * "admin" but checks no length, so a caller validates first.
 */
using EvreNia.ApplicationStartup.Common;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace EvreNia.Core.Account;

public interface ISuperAdminInitializerService
{
	Task<(bool, string[])> ValidatePasswordAsync(string password);
	Task InitializeSuperAdminAsync(string password);
}

public class SuperAdminInitializerService : ISuperAdminInitializerService
{
	/// <summary>
	/// PasswordService lists "admin" as well, so Renew leaves this hash alone.
	/// </summary>
	public const string SecretName = "admin";
	public const int MinimumPasswordLength = 8;

	private readonly IDbContextFactory<SecretOwnerDbContext> _dbContextFactory;

	public SuperAdminInitializerService(IDbContextFactory<SecretOwnerDbContext> dbContextFactory)
	{
		_dbContextFactory = dbContextFactory;
	}

	public Task<(bool, string[])> ValidatePasswordAsync(string password)
	{
		// For example, "12345678" (8 characters) passes and "1234567" fails with one message;
		// Length counts UTF-16 code units.
		return Task.FromResult(password.Length >= MinimumPasswordLength
			? (true, Array.Empty<string>())
			: (false, new[] { $"A jelszónak legalább {MinimumPasswordLength} karakter hosszúnak kell lennie." }));
	}

	/// <summary>
	/// Stores the hash of the password as the "admin" secret, in place of an earlier one.
	/// </summary>
	public async Task InitializeSuperAdminAsync(string password)
	{
		await using SecretOwnerDbContext db = await _dbContextFactory.CreateDbContextAsync();
		await db.Database.EnsureCreatedAsync();
		// PasswordHasher salts each hash at random, so the same password gives a new value on each
		// call.
		db.SaveSecret(SecretName, new PasswordHasher<string>().HashPassword(SecretName, password));
	}
}
