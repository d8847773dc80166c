/*
 * Contract states; Paid is a second name for PaymentMade, both 6.
 */
namespace LANBERO.Subscriptions.Plans.Enums;

public enum ContractStatusId
{
    Active = 1,
    Expired = 2,
    PaymentRequired = 3,
    PendingCancellation = 4,
    AwaitingPayment = 5,
    PaymentMade = 6,
    Paid = PaymentMade
}
