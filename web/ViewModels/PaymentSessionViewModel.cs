/*
 * What a new contract needs paid: its ContractId and the price to charge.
 */
namespace LANBERO.Subscriptions.Plans.ViewModels
{
    public class PaymentSessionViewModel
    {
        public string ContractId { get; set; }
        public decimal PriceToCharge { get; set; }
    }
}
