namespace EvreNia.Core.EntityFramework;

/// <summary>
/// The secret store of the start-up.
/// </summary>
public interface ISecretOwnerDbContext
{
}
