/*
 * Maps the access-level plan feature: a generic helper applies the shared plan-feature mapping,
 * then adds a required AccessLevel column capped at 200 characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.SQL.Configurations;
public class AccessFeatureConfigConfiguration : IEntityTypeConfiguration<AccessFeatureConfig>
{
    public void Configure(EntityTypeBuilder<AccessFeatureConfig> builder)
    {
    }

    public static void ConfigureEntity<T>(EntityTypeBuilder<T> builder) where T : AccessFeatureConfig
    {
        // The shared feature mapping runs first, so the access-level rule adds to it.
        PlanFeaturesConfiguration.ConfigureEntity<T>(builder);
        builder.Property(p => p.AccessLevel).HasMaxLength(200).IsRequired();
    }
}
