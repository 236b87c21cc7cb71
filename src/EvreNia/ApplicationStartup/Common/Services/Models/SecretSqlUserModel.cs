/*
 * This is the JSON body of the SqlUser action, and both properties default to empty strings.
 */
namespace EvreNia.ApplicationStartup.Common.Services.Models
{
	public class SecretSqlUserModel
	{
		public string SqlAppStartUserName { get; set; } = string.Empty;
		public string SqlAppStartPassword { get; set; } = string.Empty;
	}
}
