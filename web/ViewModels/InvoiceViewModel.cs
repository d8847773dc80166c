/*
 * Invoice as shown to clients: order and completion dates, the amount, the plan title and a status
 * as free text. CompletedDate may be null.
 */
using System;

namespace LANBERO.Subscriptions.Plans.ViewModels
{
    public class InvoiceViewModel
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public string ContractId { get; set; }
        public string PlanTitle { get; set; }
        public decimal InvoiceAmount { get; set; }
        public DateTimeOffset OrderDate { get; set; }
        public DateTimeOffset? CompletedDate { get; set; }
        public string Status { get; set; }
    }
}
