namespace EvreNia.Core.ApplicationError.Exceptions.ApplicationStartup;

/// <summary>
/// The owner password does not verify against the stored "general" secret.
/// </summary>
public class OwnerPasswordWrongException : Exception
{
}

/// <summary>
/// The secret store cannot be reached.
/// </summary>
public class OwnerAppNotStartedException : Exception
{
	public OwnerAppNotStartedException(Exception innerException) : base(innerException.Message, innerException)
	{
	}
}

/// <summary>
/// An application secret was asked for before the owner password was verified or a SQL user
/// password was set.
/// </summary>
public class CredentialAdminSecretSetFailedException : Exception
{
}
