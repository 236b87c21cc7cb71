namespace EvreNia.Core.Helpers;

public class FileSettingsOptions
{
	/// <summary>
	/// The application's data folder.
	/// </summary>
	public string FileSharePath { get; set; } = string.Empty;
}
