/*
 * Carries the user name and password posted for the secret owner login.
 */
namespace EvreNia.ApplicationStartup.Common.Models
{
	public class SecretPasswordModel
	{
		public string AppStartUserName { get; set; }
		public string AppStartPassword { get; set; }

	}
}
