/*
 * Maps a ContractTerm entity onto a given ContractTermViewModel and returns that view model.
 */
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;

namespace LANBERO.Subscriptions.Plans.Providers.Mappers.Interfaces
{
    public interface IContractTermViewModelMapper
    {
        ContractTermViewModel Map(ContractTerm model, ContractTermViewModel view);
    }
}
