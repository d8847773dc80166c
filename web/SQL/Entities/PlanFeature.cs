/*
 * Abstract base for plan features, giving each a title, resource, owning plan, type and enabled
 * flag.
 */
using Data.SQL.Entity;

namespace LANBERO.Subscriptions.Plans.SQL.Entities
{
    public abstract class PlanFeature : ConcurrencyEntityBase
    {
        public string FeatureTitle { get; set; }
        public string Resource { get; set; }

        public Guid PlanId { get; set; }
        public SubscriptionPlan Plan { get; set; }
        public FeatureEnumaration FeatureType { get; set; }

        public bool IsEnabled { get; set; }
    }
}
