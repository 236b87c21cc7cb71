/*
 * Holds one password; AskSqlUserPassword puts the posted SQL password here.
 */
namespace EvreNia.Ldap.Models;

public class AppAdminLoginModel
{
	public string AppStartPassword { get; set; } = string.Empty;
}
