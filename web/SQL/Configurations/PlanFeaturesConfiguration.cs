/*
 * Maps PlanFeature and its two subclasses into one table, told apart by a Discriminator string
 * column that holds the class name. FeatureType is saved as text and turned back into an object on
 * read.
 */
using Data.SQL.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.SQL.Configurations;

public class PlanFeaturesConfiguration : ConcurrencyEntityTypeConfiguration<PlanFeature>
{
    public override void Configure(EntityTypeBuilder<PlanFeature> builder)
    {
        base.Configure(builder);
        ConfigureEntity(builder);
        builder.HasDiscriminator<string>("Discriminator")
            .HasValue<LimitsFeatureConfig>(nameof(LimitsFeatureConfig))
            .HasValue<AccessFeatureConfig>(nameof(AccessFeatureConfig));
    }

    public static void ConfigureEntity<T>(EntityTypeBuilder<T> builder) where T : PlanFeature
    {
        builder.Property(p => p.FeatureTitle).HasMaxLength(200);
        builder.Property(p => p.Resource).HasMaxLength(200).IsRequired();
        // Saved as its Name, at most 50 characters, and rebuilt with FromName, which turns any
        // stored text except Limits into an AccessFeature.
        builder.Property(p => p.FeatureType).HasMaxLength(50).HasConversion(v => v.Name, v => FeatureEnumaration.FromName(v));
    }
}
