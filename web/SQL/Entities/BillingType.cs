/*
 * Lookup row pairing a billing type enum value with its name.
 */
using LANBERO.Subscriptions.Plans.Enums;

namespace LANBERO.Subscriptions.Plans.SQL.Entities;
public  class BillingType
{
    public BillingTypeId BillingTypeId { get; set; }
    public string Name { get; set; }
}
