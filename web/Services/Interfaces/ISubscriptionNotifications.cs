using System.Threading.Tasks;

namespace LANBERO.Subscriptions.Plans.Services.Interfaces
{
    /// <summary>
    /// Tells the notification service (another component) about subscription events.
    /// </summary>
    public interface ISubscriptionNotifications
    {
        /// <summary>
        /// ContractPurchaseService waits for each call and ignores its exceptions.
        /// </summary>
        Task SubscriptionCreated();

        Task SubscriptionChanged();

        Task SubscriptionCancelled();

        Task SubscriptionRestored();
    }
}
