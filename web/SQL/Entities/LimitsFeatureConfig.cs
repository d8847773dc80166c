/*
 * Plan feature whose setting is an optional integer maximum.
 */
namespace LANBERO.Subscriptions.Plans.SQL.Entities
{
    public class LimitsFeatureConfig : PlanFeature
    {
        // Integer Type Features
        public int? MaximumLimit { get; set; }
    }
}
