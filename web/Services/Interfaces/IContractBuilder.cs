using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Services.Interfaces
{
    /// <summary>
    /// Creates new Contract instances.
    /// </summary>
    public interface IContractBuilder
    {
        /// <summary>
        /// ConfirmPayment sets every purchase field on whatever this returns.
        /// </summary>
        Contract BuildContract();
    }
}
