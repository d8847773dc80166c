/*
 * One period of a contract, recording the plan and fee in force, its start and end, and its
 * billing type.
 */
using Data.SQL.Entity;
using LANBERO.Subscriptions.Plans.Enums;

namespace LANBERO.Subscriptions.Plans.SQL.Entities
{
    public class ContractTerm:ConcurrencyEntityBase
    {

        // RATE CARD PLAN:
        public Guid PlanId { get; set; }
        public SubscriptionPlan Plan { get; set; }
        public decimal SubscriptionFee { get; set; }

        // USER ACTIONS:
        public DateTimeOffset StartDate { get; set; }
        public DateTimeOffset EndDate { get; set; }
        public BillingType BillingType { get; set; }
        public BillingTypeId BillingTypeId { get; set; }
        /// <summary>
        /// Foreign key to the owning contract, configured from the Contract side through
        /// ContractTerms.
        /// </summary>
        public Guid ContractId { get; set; }
        public Contract Contract { get; set; }
    }
}
