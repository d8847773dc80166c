/*
 * Contract data for clients, and the input for adding a contract: plan, fee, auto-renewal, billing
 * cycle, status and the current term. NextRenewDate and StartDate are nullable, so either may be
 * unset.
 */
using System;
using LANBERO.Subscriptions.Plans.Enums;

namespace LANBERO.Subscriptions.Plans.ViewModels
{
    public class ContractViewModel
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public Guid PlanId { get; set; }
        public PlanViewModel Plan { get; set; }
        public bool AutoRenew { get; set; }
        public decimal SubscriptionFee { get; set; }
        public DateTimeOffset? NextRenewDate { get; set; }
        public DateTimeOffset? StartDate { get; set; }
        public BillingTypeId BillingTypeId { get; set; }
        public ContractStatusId ContractStatusId { get; set; }
        public ContractTermViewModel CurrentTerm { get; set; }
    }
}
