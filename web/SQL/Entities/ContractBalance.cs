using Data.SQL.Entity;

namespace LANBERO.Subscriptions.Plans.SQL.Entities
{
    public class ContractBalance : ConcurrencyEntityBase
    {
        public Guid ContractId { get; set; }
        public Contract Contract { get; set; }

        // Amount left in the contract to deduct from
        public decimal Amount { get; set; }

        // Date of when the Amount expires and is no longer available
        public DateTimeOffset ExpiresOn { get; set; }
        /// <summary>
        /// Defaults to true, so a new balance counts as active unless cleared.
        /// </summary>
        public bool IsActive { get; set; } = true;
    }
}
