/*
 * Permission checks for the current user: managing plans and subscribing.
 */
namespace LANBERO.Subscriptions.Plans.Providers.UserSession.Interfaces
{
    public interface ISessionAuthorization
    {
        bool CanManagePlans();

        bool CanSubscribe();
    }
}
