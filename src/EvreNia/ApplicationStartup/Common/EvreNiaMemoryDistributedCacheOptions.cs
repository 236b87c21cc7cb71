/*
 * Hands out a new default MemoryDistributedCacheOptions object on every read of Value.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace EvreNia.ApplicationStartup.Common;

public class EvreNiaMemoryDistributedCacheOptions : IOptions<MemoryDistributedCacheOptions>
{
	public MemoryDistributedCacheOptions Value => new ();
}
