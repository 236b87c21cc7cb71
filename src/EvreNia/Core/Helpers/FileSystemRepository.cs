/*
 * An empty class that implements the member-less IFileSystemRepository.
 */
using EvreNia.Core.Abstractions;

namespace EvreNia.Core.Helpers;

public class FileSystemRepository : IFileSystemRepository
{
}
