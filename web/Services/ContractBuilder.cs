using LANBERO.Subscriptions.Plans.Services.Interfaces;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Services
{
    /// <summary>
    /// Concrete implementation of IContractBuilder for creating new Contract instances.
    /// </summary>
    public class ContractBuilder : IContractBuilder
    {
        /// <summary>
        /// Constructor for ContractBuilder.
        /// </summary>
        public ContractBuilder() { }

        /// <summary>
        /// Create and return a new Contract instance.
        /// </summary>
        /// <returns>A new Contract object.</returns>
        public Contract BuildContract()
        {
            // Each call returns a new, separate Contract with only its default values, so callers
            // must fill it before it is saved.
            return new Contract();
        }
    }
}
