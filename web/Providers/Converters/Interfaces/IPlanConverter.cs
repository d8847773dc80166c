/*
 * Marker interface for the plan converter provider; it declares no members.
 */
namespace LANBERO.Subscriptions.Plans.Providers.Converters.Interfaces
{
    public interface IPlanConverter
    {
    }
}
