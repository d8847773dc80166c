/*
 * Reads invoices, meaning ContractOrder rows that pass the injected filter expression, have a
 * CompletedDate and come with their Plan loaded. The single lookup by id and the full list both
 * hand their query to the same Invoices step, so both apply the same selection. The filter
 * expression comes from IInvoiceFilterService, so which orders are shown can change without
 * changing this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataContext.EF.Library;
using DataContext.EF.Library.Interfaces;
using Microsoft.EntityFrameworkCore;
using ServiceUtility.Models;
using LANBERO.Subscriptions.Plans.Services.Interfaces;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Services
{
    /// <summary>
    /// Invoices: the completed orders, with their plan.
    /// </summary>
    public class InvoiceService : Data.SQL.Service.ServiceComponent<ContractOrder>
    {
        private readonly IInvoiceFilterService invoiceFilterService;

        /// <summary>
        /// Constructor method.
        /// </summary>
        /// <param name="unitOfWork">Database Unit of Work object.</param>
        /// <param name="invoiceFilterService">Selects the orders shown.</param>
        public InvoiceService(IUnitOfWork<EntityDatabaseContext> unitOfWork, IInvoiceFilterService invoiceFilterService) : base(unitOfWork)
        {
            this.invoiceFilterService = invoiceFilterService ?? throw new ArgumentNullException(nameof(invoiceFilterService));
        }

        public Task<ServiceResult<ContractOrder>> GetInvoice(Guid id) => GetAsync(x => x.Id == id, Invoices);

        /// <summary>
        /// Always reports success; an empty list means no order matched.
        /// </summary>
        public async Task<ServiceResult<List<ContractOrder>>> GetInvoices()
            => new ServiceResult<List<ContractOrder>> { Data = await Invoices(GetDbSet<ContractOrder>()).ToListAsync(), Succeeded = true };

        /// <summary>
        /// The injected filter is applied first, then orders without a CompletedDate are dropped.
        /// Both conditions stay in the query, so EF Core can run them in the database, and Include
        /// loads the Plan of each order returned.
        /// </summary>
        private IQueryable<ContractOrder> Invoices(IQueryable<ContractOrder> orders)
            => orders.Where(invoiceFilterService.GetOrderExpression).Where(x => x.CompletedDate != null).Include(x => x.Plan);
    }
}
