/*
 * Maps Contract on top of the concurrency base configuration. A static generic helper holds the
 * rules so derived contract types can reuse them: decimal(18,2) for the fee, millisecond
 * datetimeoffset dates, required plan, billing type and status keys, indexes on ContractId and
 * status, and links to the plan and to the contract's terms.
 */
using Data.SQL.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.SQL.Configurations
{
    public class ContractConfiguration : ConcurrencyEntityTypeConfiguration<Contract>
    {
        public override void Configure(EntityTypeBuilder<Contract> builder)
        {
            base.Configure(builder);
            ConfigureEntity(builder);
        }

        public static void ConfigureEntity<T>(EntityTypeBuilder<T> builder)
            where T : Contract
        {
            builder.Property(p => p.SubscriptionFee).HasPrecision(18, 2);
            builder.Property(p => p.PlanId).IsRequired();
            builder.Property(p => p.NextRenewDate).HasColumnType("datetimeoffset(3)");
            builder.Property(p => p.StartDate).HasColumnType("datetimeoffset(3)");
            builder.Property(p => p.BillingTypeId).IsRequired();
            builder.Property(p => p.ContractStatusId).IsRequired();
            // This ContractId is a string business identifier, separate from the Guid
            // ContractTerm.ContractId foreign key.
            builder.Property(p => p.ContractId).HasMaxLength(200).IsRequired();
            builder.HasIndex(i => i.ContractId);
            builder.HasIndex(i => i.ContractStatusId);
            // WithMany() with no argument gives the plan no collection of its contracts.
            builder.HasOne<SubscriptionPlan>(e => e.Plan).WithMany().HasForeignKey(f => f.PlanId);
            builder.HasMany<ContractTerm>(nameof(Contract.ContractTerms)).WithOne(nameof(ContractTerm.Contract)).HasForeignKey(nameof(ContractTerm.ContractId));
        }
    }
}
