// Stand-in for Data.SQL.Entity: the base of every stored entity and its EF Core configuration.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Data.SQL.Entity;

public abstract class ConcurrencyEntityBase
{
    public Guid Id { get; set; }
    public int Version { get; set; }
    public DateTime CreatedAtUTC { get; set; }
}

public abstract class ConcurrencyEntityTypeConfiguration<T> : IEntityTypeConfiguration<T>
    where T : ConcurrencyEntityBase
{
    public virtual void Configure(EntityTypeBuilder<T> builder)
    {
        builder.HasKey(p => p.Id);
        builder.Property(p => p.Version).IsConcurrencyToken();
    }
}
