using Microsoft.AspNetCore.Http;

namespace EvreNia.Core.ApplicationService.Auth;

public interface IAuthService
{
	void SecretAdminLogin(string userName, string password);
}

/// <summary>
/// Signs the secret owner in for the session; the password was verified before by the password
/// service.
/// </summary>
public class AuthService : IAuthService
{
	public const string SecretAdminUserNameSessionKey = "SecretAdminUserName";

	private readonly IHttpContextAccessor _httpContextAccessor;

	public AuthService(IHttpContextAccessor httpContextAccessor)
	{
		_httpContextAccessor = httpContextAccessor;
	}

	public void SecretAdminLogin(string userName, string password)
	{
		_httpContextAccessor.HttpContext!.Session.SetString(SecretAdminUserNameSessionKey, userName);
	}
}
