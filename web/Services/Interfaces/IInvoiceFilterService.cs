using System;
using System.Linq.Expressions;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Services.Interfaces
{
    /// <summary>
    /// Selects the orders that are shown as invoices.
    /// </summary>
    public interface IInvoiceFilterService
    {
        /// <summary>
        /// Used inside an IQueryable Where, so EF Core must be able to translate it.
        /// </summary>
        Expression<Func<ContractOrder, bool>> GetOrderExpression { get; }
    }
}
