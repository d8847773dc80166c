/*
 * Maps plans both ways: entity to view model, either filling a given view or making a new one, and
 * view model back to entity.
 */
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;

namespace LANBERO.Subscriptions.Plans.Providers.Mappers.Interfaces
{
    public interface IPlanViewModelMapper
    {
        PlanViewModel Map(SubscriptionPlan model, PlanViewModel view);

        PlanViewModel Map(SubscriptionPlan model);

        SubscriptionPlan Map(PlanViewModel view);
    }
}
