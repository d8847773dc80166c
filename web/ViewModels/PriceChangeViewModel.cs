/*
 * Declares a class holding one settable decimal price, zero by default.
 */
namespace LANBERO.Subscriptions.Plans.ViewModels
{
    public class PriceChangeViewModel
    {
        public decimal Price { get; set; }
    }
}
