/*
 * Subscription contract linking a plan to renewal settings, fee, dates, billing type, status,
 * terms and balances.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Data.SQL.Entity;
using LANBERO.Subscriptions.Plans.Enums;

namespace LANBERO.Subscriptions.Plans.SQL.Entities;

public class Contract : ConcurrencyEntityBase
{
    // From User Request
    public Guid PlanId { get; set; }
    public SubscriptionPlan Plan { get; set; }
    public bool AutoRenew { get; set; }
    public decimal SubscriptionFee { get; set; }

    // User Controlled
    public DateTimeOffset? NextRenewDate { get; set; }
    public DateTimeOffset? StartDate { get; set; }
    public BillingType BillingType { get; set; }
    public BillingTypeId BillingTypeId { get; set; }
    public string ContractId { get; set; }
    public ContractStatus Status { get; set; }
    public ContractStatusId ContractStatusId { get; set; } 

    /// <summary>
    /// Starts as an empty list, so terms can be added straight away; contractBalances has no
    /// initialiser and can be null.
    /// </summary>
    public IList<ContractTerm> ContractTerms { get; set; } = new List<ContractTerm>();
    public IList<ContractBalance> contractBalances { get; set; }

    /// <summary>
    /// CurrentTerm and TotalTerms have no columns, so code must fill them after loading, and they
    /// are never saved.
    /// </summary>
    [NotMapped]
    public ContractTerm CurrentTerm { get; set; }
    [NotMapped]
    public int TotalTerms { get; set; }
}
