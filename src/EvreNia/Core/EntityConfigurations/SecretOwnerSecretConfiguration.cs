/*
 * Maps secrets to the table SecretOwnerSecrets keyed by Name, so each name holds one row and
 * Find(name) looks it up.
 */
using EvreNia.Core.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace EvreNia.Core.EntityConfigurations;

public class SecretOwnerSecretConfiguration : IEntityTypeConfiguration<SecretOwnerSecret>
{
	public void Configure(EntityTypeBuilder<SecretOwnerSecret> builder)
	{
		builder.ToTable("SecretOwnerSecrets");
		builder.HasKey(s => s.Name);
		// A name longer than 200 characters does not fit the key column.
		builder.Property(s => s.Name).HasMaxLength(200);
		builder.Property(s => s.Value).IsRequired();
	}
}
