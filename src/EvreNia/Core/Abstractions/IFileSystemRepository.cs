/*
 * Declares IFileSystemRepository with no members; FileSystemRepository implements it.
 */
namespace EvreNia.Core.Abstractions;

public interface IFileSystemRepository
{
}
