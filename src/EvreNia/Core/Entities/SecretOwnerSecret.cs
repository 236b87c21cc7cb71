namespace EvreNia.Core.Entities;

/// <summary>
/// One named secret: a password hash or a protected credential, never a plain password.
/// </summary>
public class SecretOwnerSecret
{
	public string Name { get; set; } = string.Empty;
	public string Value { get; set; } = string.Empty;
}
