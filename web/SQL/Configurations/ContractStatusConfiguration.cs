/*
 * Stores ContractStatusId as an int and seeds one ContractStatus row per distinct enum value,
 * named after that value.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.Enums;
namespace LANBERO.Subscriptions.Plans.SQL.Configurations
{
    public class ContractStatusConfiguration : IEntityTypeConfiguration<ContractStatus>
    {
        public void Configure(EntityTypeBuilder<ContractStatus> builder)
        {
            builder.Property(p => p.ContractStatusId).HasConversion<int>();
            // Paid and PaymentMade share the value 6 and both come out of Enum.GetValues; Distinct
            // drops the repeat, so six rows are seeded with no status id twice.
            builder.HasData(
                Enum.GetValues(typeof(ContractStatusId))
                .Cast<ContractStatusId>()
                .Distinct()
                .Select(e => new ContractStatus()
                {
                    ContractStatusId = e,
                    Name = e.ToString()
                })
            );
        }
    }
}
