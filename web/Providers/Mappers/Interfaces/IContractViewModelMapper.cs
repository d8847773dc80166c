/*
 * Converts a Contract entity to its view model, and a view model back into a Contract entity.
 */
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;

namespace LANBERO.Subscriptions.Plans.Providers.Mappers.Interfaces
{
    public interface IContractViewModelMapper
    {
        ContractViewModel Map(Contract model);

        Contract Map(ContractViewModel view);
    }
}
