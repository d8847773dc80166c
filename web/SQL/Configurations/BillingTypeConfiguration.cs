/*
 * Stores BillingTypeId as an int column and seeds the BillingType lookup table with one row per
 * enum member, using the member's name as Name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.Enums;
namespace LANBERO.Subscriptions.Plans.SQL.Configurations
{
    public class BillingTypeConfiguration : IEntityTypeConfiguration<BillingType>
    {
        public void Configure(EntityTypeBuilder<BillingType> builder)
        {
            builder.Property(p => p.BillingTypeId).HasConversion<int>();
            // Seed rows are built from the enum when the model is built, so adding or renaming a
            // member changes the seed data and needs a new migration.
            builder.HasData(
                Enum.GetValues(typeof(BillingTypeId))
                .Cast<BillingTypeId>()
                .Select(e => new BillingType()
                {
                    BillingTypeId = e,
                    Name = e.ToString()
                })
            );
        }
    }
}
