/*
 * Plan feature whose setting is a text access level.
 */
namespace LANBERO.Subscriptions.Plans.SQL.Entities;
public class AccessFeatureConfig: PlanFeature
{
    // Access-Level Features
    public string AccessLevel { get; set; }
}
