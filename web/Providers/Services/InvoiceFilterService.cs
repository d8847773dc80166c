/*
 * Supplies an order filter expression that returns true for every ContractOrder, so it matches all
 * orders.
 */
using System;
using System.Linq.Expressions;
using LANBERO.Subscriptions.Plans.Services.Interfaces;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Providers.Services
{
    public class InvoiceFilterService : IInvoiceFilterService
    {
        public Expression<Func<ContractOrder, bool>> GetOrderExpression => GetExpression();

        private Expression<Func<ContractOrder, bool>> GetExpression() => x => true;
    }
}
