/*
 * Maps ContractBalance on top of the concurrency base configuration. ExpiresOn is stored as
 * datetimeoffset with millisecond precision and Amount as decimal(18,2). Each balance belongs to
 * one contract through ContractId and appears in Contract.contractBalances.
 */
using Data.SQL.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.SQL.Configurations;

public class ContractBalanceConfiguration : ConcurrencyEntityTypeConfiguration<ContractBalance>
{
    public override void Configure(EntityTypeBuilder<ContractBalance> builder)
    {
        base.Configure(builder);
        ConfigureEntity<ContractBalance>(builder);
    }

    /// <summary>
    /// Generic, so types derived from ContractBalance can reuse the same mapping.
    /// </summary>
    public static void ConfigureEntity<T>(EntityTypeBuilder<T> builder) where T : ContractBalance
    {
        builder.Property(p => p.ExpiresOn).HasColumnType("datetimeoffset(3)");
        builder.Property(p => p.Amount).HasPrecision(18, 2);
        builder.HasOne<Contract>(p => p.Contract).WithMany(nameof(Contract.contractBalances)).HasForeignKey(f => f.ContractId);
    }
}
