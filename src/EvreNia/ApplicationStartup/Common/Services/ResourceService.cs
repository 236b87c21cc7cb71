using System.Resources;

namespace EvreNia.ApplicationStartup.Common.Services;

public interface IResouceService
{
	object GetStaticResource(string key);
}

/// <summary>
/// The UI texts of the start-up pages, from ResourceService.resx; a key it does not hold comes back
/// as the key itself.
/// </summary>
public class ResourceService : IResouceService
{
	private static readonly ResourceManager Resources = new(typeof(ResourceService));

	public object GetStaticResource(string key) => Resources.GetString(key) ?? key;
}
