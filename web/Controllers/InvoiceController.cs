/*
 * Serves read-only invoice endpoints under api/Invoice, and both of them require the subscribe
 * permission. InvoiceService loads contract orders, and the private Mapper turns each order into
 * an InvoiceViewModel through CloneFrom or CloneFromList before the 200 response.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using DataContext.Shared.Library.Extensions;
using LANBERO.Domain.Service.Extensions;
using LANBERO.Subscriptions.Plans.Providers.UserSession.Interfaces;
using LANBERO.Subscriptions.Plans.Services;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;

namespace LANBERO.Subscriptions.Plans.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class InvoiceController : ControllerBase
    {
        private readonly ISessionAuthorization sessionAuthorization;
        private readonly InvoiceService invoiceService;
        public InvoiceController(ISessionAuthorization sessionAuthorization, InvoiceService invoiceService)
        {
            this.sessionAuthorization = sessionAuthorization ?? throw new ArgumentNullException(nameof(sessionAuthorization));
            this.invoiceService = invoiceService ?? throw new ArgumentNullException(nameof(invoiceService));
        }

        [HttpGet("{id}")]
        [Produces("application/json")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(401)]

        public virtual async Task<IActionResult> Get([FromRoute] Guid id)
        {
            // Unlike the contract reads, invoices need only the subscribe permission, and a caller
            // without it gets 401.
            if (!sessionAuthorization.CanSubscribe())
                return Unauthorized();
            var response = await invoiceService.GetInvoice(id);
            return Ok(response.CloneFrom(Mapper));
        }

        [HttpGet]
        [Produces("application/json")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(401)]

        public virtual async Task<IActionResult> Get()
        {
            if (!sessionAuthorization.CanSubscribe())
                return Unauthorized();
            // This endpoint takes no paging or filter arguments, so InvoiceService alone decides
            // which orders are returned.
            var response = await invoiceService.GetInvoices();
            return Ok(response.CloneFromList(Mapper));
        }

        /// <summary>
        /// Maps one ContractOrder to its invoice view: AmountToPay becomes InvoiceAmount and the
        /// plan's name becomes PlanTitle, so order.Plan must be loaded or this mapping throws.
        /// </summary>
        private InvoiceViewModel Mapper(ContractOrder order)
        {
            // Status reduces the order state to two labels: Paid only for ContractStatusId.Paid,
            // and Due for every other status.
            return new InvoiceViewModel()
            {
                Id = order.Id,
                Version = order.Version,
                CompletedDate = order.CompletedDate,
                InvoiceAmount = order.AmountToPay,
                OrderDate = order.OrderDate,
                ContractId = order.ContractId,
                PlanTitle = order.Plan.PlanName,
                Status = order.StatusId == Enums.ContractStatusId.Paid ? "Paid" : "Due"
            };
        }
    }
}
