/*
 * Declares ILdapService, an interface that has no members.
 */
namespace EvreNia.Ldap.Services;

public interface ILdapService
{
}
