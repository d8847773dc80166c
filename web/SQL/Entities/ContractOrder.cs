/*
 * Order placed against a subscription plan. It holds the monthly charge, available credit, amount
 * to pay, expiry, status, order and completion dates, and an optional link to the resulting
 * contract.
 */
using Data.SQL.Entity;
using LANBERO.Subscriptions.Plans.Enums;
namespace LANBERO.Subscriptions.Plans.SQL.Entities
{
    public class ContractOrder : ConcurrencyEntityBase
    {
        public Guid PlanId { get; set; }
        public SubscriptionPlan Plan { get; set; }
        public BillingTypeId BillingTypeId { get; set; }
        public BillingType BillingType { get; set; }
        public decimal MonthlyCharge { get; set; }
        public decimal AvailableCredit { get; set; }
        public decimal AmountToPay { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
        public ContractStatus Status { get; set; }
        public ContractStatusId StatusId { get; set; }
        public DateTimeOffset OrderDate { get; set; }
        /// <summary>
        /// Null while the order has no completion date.
        /// </summary>
        public DateTimeOffset? CompletedDate { get; set; }

        // Renewal Controlled
        public string ContractId { get; set; }

        // Completion Controlled
        public Contract OrderContract { get; set; }
        /// <summary>
        /// Nullable, so an order can exist without a linked contract.
        /// </summary>
        public Guid? OrderContractId { get; set; }
    }
}
