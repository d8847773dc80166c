/*
 * One contract term as exchanged with clients: the plan and fee it covers, its start and end dates
 * and billing cycle, with a Version.
 */
using System;
using LANBERO.Subscriptions.Plans.Enums;

namespace LANBERO.Subscriptions.Plans.ViewModels
{
    public class ContractTermViewModel
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public Guid PlanId { get; set; }
        public PlanViewModel Plan { get; set; }
        public decimal SubscriptionFee { get; set; }
        public DateTimeOffset StartDate { get; set; }
        public DateTimeOffset EndDate { get; set; }
        public BillingTypeId BillingTypeId { get; set; }
    }
}
