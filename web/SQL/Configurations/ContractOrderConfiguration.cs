/*
 * Maps ContractOrder to its table: the three money columns to decimal with 18 digits and 2 after
 * the point, the three dates to datetimeoffset with millisecond precision, and ContractId to a
 * required, indexed string of at most 200 characters.
 */
using Data.SQL.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.SQL.Configurations;

public class ContractOrderConfiguration : ConcurrencyEntityTypeConfiguration<ContractOrder>
{
    public override void Configure(EntityTypeBuilder<ContractOrder> builder)
    {
        base.Configure(builder);
        // ConfigureEntity is static and generic over ContractOrder subtypes, so the same column
        // rules can be applied to a derived entity's builder.
        ConfigureEntity<ContractOrder>(builder);
    }

    public static void ConfigureEntity<T>(EntityTypeBuilder<T> builder) where T : ContractOrder
    {
        builder.Property(p => p.MonthlyCharge).HasPrecision(18, 2);
        builder.Property(p => p.AvailableCredit).HasPrecision(18, 2);
        builder.Property(p => p.AmountToPay).HasPrecision(18, 2);
        builder.Property(p => p.OrderDate).HasColumnType("datetimeoffset(3)");
        builder.Property(p => p.CompletedDate).HasColumnType("datetimeoffset(3)");
        builder.Property(p => p.ExpiresOn).HasColumnType("datetimeoffset(3)");
        builder.Property(p => p.ContractId).HasMaxLength(200).IsRequired();
        builder.HasIndex(i => i.ContractId);
    }
}
