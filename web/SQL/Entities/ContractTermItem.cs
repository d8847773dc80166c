/*
 * Entry within a contract term recording the carried-over and paid amounts, the plan, dates,
 * active flag and billing cycle, plus an optional link to another item.
 */
using Data.SQL.Entity;
using LANBERO.Subscriptions.Plans.Enums;

namespace LANBERO.Subscriptions.Plans.SQL.Entities
{
    public class ContractTermItem : ConcurrencyEntityBase
    {
        // RATE CARD PLAN:
        public Guid ContractTermId { get; set; }
        public ContractTerm ContractTerm { get; set; }
        public decimal AmountCarriedOver { get; set; }
        public decimal AmountPaid { get; set; }

        // USER ACTIONS:
        public Guid PlanId { get; set; }
        public SubscriptionPlan Plan { get; set; }
        public DateTimeOffset StartDate { get; set; }
        public DateTimeOffset EndDate { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// The billing cycle reuses the BillingTypeId enum.
        /// </summary>
        public BillingTypeId BillingCycle { get; set; }
        /// <summary>
        /// Optional self-reference; null when the item links to no other item.
        /// </summary>
        public Guid? LinkTermItemId { get; set; }
        public ContractTermItem LinkTermItem { get; set; }
    }
}
