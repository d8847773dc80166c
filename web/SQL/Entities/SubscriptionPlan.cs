/*
 * Subscription plan with name, description, code, monthly price, visibility flags and features.
 */
using Data.SQL.Entity;

namespace LANBERO.Subscriptions.Plans.SQL.Entities;

public class SubscriptionPlan : ConcurrencyEntityBase
{
    public string PlanName { get; set; }
    public string PlanDescription { get; set; }
    public string PlanCode { get; set; }
    /// <summary>
    /// Reset by PlanInterceptor on each async save that adds or modifies this plan.
    /// </summary>
    public byte[] RowNum { get; set; }
    public decimal MonthlyPrice { get; set; }
    public bool IsRecommended { get; set; }
    public bool IsPublic { get; set; }
    // Features
    public ICollection<PlanFeature> Features { get; set; }
}
