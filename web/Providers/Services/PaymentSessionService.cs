/*
 * Handles payment sessions through the billing provider and the contract purchase service.
 * CompletePayment obtains a contract with GetForUpdate and confirms the session's payment against
 * that contract's data. GetSessionDetails calls GetForUpdate, loads the session's order, and
 * builds a Stripe payment context whose amount is the order's amount to pay in cents.
 */
using System;
using System.Threading.Tasks;
using LANBERO.Payments.Contexts;
using LANBERO.Payments.Providers.Services.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Services.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Helpers;
using LANBERO.Subscriptions.Plans.Services;
using LANBERO.Subscriptions.Plans.Services.Interfaces;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Providers.Services
{
    public class PaymentSessionService : IPaymentSessionService
    {
        private readonly IBillingServiceProvider _billingServiceProvider;
        private readonly ContractServiceProviderBase<Contract> _contractSP;
        private readonly ContractPurchaseService _contractPurchase;

        public PaymentSessionService(IBillingServiceProvider billingServiceProvider,
                                     ContractServiceProviderBase<Contract> contractSP,
                                     ContractPurchaseService contractPurchase)
        {
            _billingServiceProvider = billingServiceProvider ?? throw new ArgumentNullException(nameof(billingServiceProvider));
            _contractSP = contractSP ?? throw new ArgumentNullException(nameof(contractSP));
            _contractPurchase = contractPurchase ?? throw new ArgumentNullException(nameof(contractPurchase));
        }

        public async Task CompletePayment(string sessionId)
        {
            var lockedContract = await _billingServiceProvider.GetForUpdate();
            await _contractPurchase.ConfirmPayment(sessionId, lockedContract.Data);
        }

        public async Task<PaymentIdentityContext> GetSessionDetails(string sessionId)
        {
            await _billingServiceProvider.GetForUpdate();
            var invoice = await _contractPurchase.GetOrder(sessionId);
            // The amount goes through ConvertToCents, so an order of 49.90 becomes 4990. The name,
            // email and id are fixed literals, not read from the order.
            var paymentIdentityContext = new StripePaymentContext() { Name = "Test user2", Email = "testuser2@mail.example", Id = "10010019", Amount = ContractPriceCalculation.ConvertToCents(invoice.AmountToPay) };
            return CompletePaymentContext(paymentIdentityContext);
        }

        /// <summary>
        /// Virtual so that a subclass can fill in or replace the context; this version returns it
        /// unchanged.
        /// </summary>
        protected virtual PaymentIdentityContext CompletePaymentContext(PaymentIdentityContext paymentIdentityContext) => paymentIdentityContext;
    }
}
