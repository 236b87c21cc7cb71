/*
 * View models for the SQL setup page: page text, form action and a list of SQL logins with their
 * status.
 */
namespace EvreNia.ApplicationStartup.Common.Models
{
	/// <summary>
	/// One SQL login shown on the setup page: its credential name, user name, type ("admin" or
	/// "secret") and login result.
	/// </summary>
	public class SqlInitViewModelUser
	{
		public string CredentialName { get; set; }
		public string UserName { get; set; }
		public string UserType { get; set; }
		public bool CanLogin { get; set; }
		public string LoginErrorMessage { get; set; }

	}
	public class SqlInitViewModel
	{
		public string Title { get; set; }
		public string Description { get; set; }
		public string Action { get; set; }
		/// <summary>
		/// Starts as an empty list so callers can Add users without creating it first.
		/// </summary>
		public List<SqlInitViewModelUser> Users { get; set; } = new List<SqlInitViewModelUser>();


	}
}
