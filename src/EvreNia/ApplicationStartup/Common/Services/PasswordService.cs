using EvreNia.Core.ApplicationError.Exceptions.ApplicationStartup;
using EvreNia.Core.Entities;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;

namespace EvreNia.ApplicationStartup.Common.Services;

public interface IPasswordService
{
	void SetSecretOwnerPassword(string password);
	void SetSecretSqlUserPassword(string credentialName, string password);
	void CreateApplicationSecret(string secretName);
	void Renew();
}

/// <summary>
/// Keeps the owner password of this process in memory and the secrets in the secret store: the
/// owner password ("general") and the admin password as hashes, the SQL credentials protected.
/// </summary>
public class PasswordService : IPasswordService
{
	public const string DataProtectionPurpose = "EvreNia.ApplicationStartup.SqlCredential";
	public const string OwnerSecretName = "general";

	/// <summary>
	/// Rows that are not SQL credentials.
	/// </summary>
	private static readonly string[] ApplicationSecretNames = [OwnerSecretName, "sqlAdmin", "admin"];

	private readonly IDbContextFactory<SecretOwnerDbContext> _dbContextFactory;
	private readonly IDataProtector _protector;
	private readonly PasswordHasher<string> _passwordHasher = new();
	private string? _ownerPassword;
	private bool _ownerPasswordVerified;
	private string? _sqlUserCredentialName;

	public PasswordService(IDbContextFactory<SecretOwnerDbContext> dbContextFactory, IDataProtectionProvider dataProtectionProvider)
	{
		_dbContextFactory = dbContextFactory;
		_protector = dataProtectionProvider.CreateProtector(DataProtectionPurpose);
	}

	public void SetSecretOwnerPassword(string password)
	{
		_ownerPassword = password;
		_ownerPasswordVerified = false;
	}

	public void SetSecretSqlUserPassword(string credentialName, string password)
	{
		UseStore(db => db.SaveSecret(credentialName, _protector.Protect(password)));
		_sqlUserCredentialName = credentialName;
	}

	/// <summary>
	/// "general" stores the hash of the owner password, or verifies the password against it; any
	/// other secret needs the owner verified and a SQL user password set, and names that credential.
	/// </summary>
	public void CreateApplicationSecret(string secretName)
	{
		if (secretName != OwnerSecretName && (!_ownerPasswordVerified || _sqlUserCredentialName == null))
		{
			throw new CredentialAdminSecretSetFailedException();
		}
		UseStore(db =>
		{
			if (secretName != OwnerSecretName)
			{
				db.SaveSecret(secretName, _sqlUserCredentialName!);
				return;
			}
			SecretOwnerSecret? owner = db.Secrets.Find(OwnerSecretName);
			if (owner == null)
			{
				db.SaveSecret(OwnerSecretName, _passwordHasher.HashPassword(OwnerSecretName, _ownerPassword!));
			}
			else if (_passwordHasher.VerifyHashedPassword(OwnerSecretName, owner.Value, _ownerPassword!) == PasswordVerificationResult.Failed)
			{
				throw new OwnerPasswordWrongException();
			}
			_ownerPasswordVerified = true;
		});
	}

	/// <summary>
	/// Protects every stored SQL credential again.
	/// </summary>
	public void Renew()
	{
		UseStore(db =>
		{
			foreach (SecretOwnerSecret secret in db.Secrets.Where(s => !ApplicationSecretNames.Contains(s.Name)))
			{
				secret.Value = _protector.Protect(_protector.Unprotect(secret.Value));
			}
			db.SaveChanges();
		});
	}

	/// <summary>
	/// EF Core hands on a failed connection as it is, or inside an InvalidOperationException when
	/// it takes the failure for a transient one.
	/// </summary>
	private void UseStore(Action<SecretOwnerDbContext> work)
	{
		try
		{
			using SecretOwnerDbContext db = _dbContextFactory.CreateDbContext();
			db.Database.EnsureCreated();
			work(db);
		}
		catch (Exception ex) when (ex is DbException || ex.InnerException is DbException)
		{
			throw new OwnerAppNotStartedException(ex);
		}
	}
}
