/*
 * Computes subscription charges: the price of a plan for a billing cycle, the amount due when a
 * contract changes plan or cycle, the unused credit of the current term, and conversion of amounts
 * to whole cents. GetPrice underlies the price calculations. Every bill-due result passes through
 * EnsurePriceNotNegative, so no charge returned there is below zero.
 */
using System;
using System.Globalization;
using System.Linq;
using LANBERO.Subscriptions.Plans.Enums;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;

namespace LANBERO.Subscriptions.Plans.Providers.Helpers
{
    public class ContractPriceCalculation
    {
        public ContractPriceCalculation()
        {
        }

        /// <summary>
        /// Starts from the new plan's cycle price, then looks for the contract's term ending on
        /// NextRenewDate. A different plan charges the difference from that term's price: new 100
        /// monthly against old 80 monthly gives 20. The same plan charges nothing unless the cycle
        /// changes to yearly. Without a contract or matching term, the full price is due.
        /// </summary>
        public static PriceChangeViewModel CalculateBillDue(Guid planId, decimal subscriptionFee, BillingTypeId billingTypeId, Contract contract = null)
        {
            var priceChangeView = new PriceChangeViewModel();
            var planPrice = GetPrice(billingTypeId, subscriptionFee);
            priceChangeView.Price = planPrice;

            if (contract != null)
            {
                var term = contract.ContractTerms?.FirstOrDefault(x => x.EndDate == contract.NextRenewDate);
                if (term != null)
                {
                    if (term.PlanId != planId)
                    {
                        var oldPrice = GetPrice(term.BillingTypeId, term.SubscriptionFee);
                        var result = planPrice - oldPrice;

                        priceChangeView.Price = result;
                        return EnsurePriceNotNegative(priceChangeView);
                    }
                    else
                    {
                        if (billingTypeId != term.BillingTypeId && billingTypeId == BillingTypeId.Yearly)
                        {
                            var futurePrice = GetPrice(billingTypeId, contract.SubscriptionFee);
                            // The yearly price is based on contract.SubscriptionFee, and the
                            // monthly fee is subtracted from it: a fee of 10 gives 108 - 10 = 98.
                            priceChangeView.Price = futurePrice - contract.SubscriptionFee;
                            return EnsurePriceNotNegative(priceChangeView);
                        }
                        else
                        {
                            priceChangeView.Price = 0.00M;
                            return EnsurePriceNotNegative(priceChangeView);
                        }
                    }
                }
            }
            return EnsurePriceNotNegative(priceChangeView);
        }

        public static PriceChangeViewModel CalculateBillDue(SubscriptionPlan subscriptionPlan, BillingTypeId billingTypeId, Contract contract = null) => CalculateBillDue(subscriptionPlan.Id, subscriptionPlan.MonthlyPrice, billingTypeId, contract);

        public static long CalculateBillDue(Contract contract) => ConvertToCents(CalculateBillDue(contract.PlanId, contract.SubscriptionFee, contract.BillingTypeId, contract).Price);

        /// <summary>
        /// Yearly applies a 10% discount to twelve months: 20 monthly becomes (20 - 2) * 12 = 216.
        /// Any other cycle returns the monthly price unchanged.
        /// </summary>
        public static decimal GetPrice(BillingTypeId billingCycle, decimal monthlyPrice) => billingCycle == BillingTypeId.Yearly ? (monthlyPrice - monthlyPrice * 1.0M / 10.0M) * 12.0M : monthlyPrice;

        private static decimal GetYearDiscountPrice(BillingTypeId billingCycle, decimal monthlyPrice) => billingCycle == BillingTypeId.Yearly ? (monthlyPrice - monthlyPrice * 1.0M / 10.0M) : monthlyPrice;

        /// <summary>
        /// The credit left in the contract's current term: the term's price times the share of the term not yet used.
        /// </summary>
        public static ContractAccount GetContractAccount(Contract contract)
        {
            var term = contract?.CurrentTerm;
            if (term == null) return new ContractAccount(0.00M);

            var termTicks = (term.EndDate - term.StartDate).Ticks;
            // Clamping keeps the remaining time between zero and the full term length. An ended
            // term leaves no credit, and a term that has not started counts as wholly unused.
            var ticksLeft = Math.Clamp((term.EndDate - DateTimeOffset.UtcNow).Ticks, 0, termTicks);
            // The share of time left scales the term price: half the term left on a price of 216
            // gives 108.00. A zero-length term yields 0 instead of dividing by zero.
            var balance = termTicks > 0 ? GetPrice(term.BillingTypeId, term.SubscriptionFee) * ticksLeft / termTicks : 0.00M;
            return new ContractAccount(Math.Round(balance, 2));
        }

        public record ContractAccount(decimal Balance);

        /// <summary>
        /// Formats with two decimals in the invariant culture and removes the point: 12.5 becomes
        /// "12.50" and then 1250, and 0.5 becomes ".50" and then 50.
        /// </summary>
        public static long ConvertToCents(decimal charge) => long.Parse(charge.ToString("##.00", CultureInfo.InvariantCulture).Replace(".", string.Empty), CultureInfo.InvariantCulture);

        private static PriceChangeViewModel EnsurePriceNotNegative(PriceChangeViewModel priceChangeView)
        {
            if (priceChangeView.Price < 0)
            {
                priceChangeView.Price = 0.00M;
            }

            return priceChangeView;
        }
    }
}
