/*
 * Billing cycle of a contract: monthly is 1, yearly is 2.
 */
namespace LANBERO.Subscriptions.Plans.Enums;

public enum BillingTypeId
{
    Monthly = 1,
    Yearly = 2
}
