/*
 * Declares the contract view-model converter with an empty constructor and no members of its own,
 * so it relies on BaseConverterProvider for its behavior.
 */
using Data.SQL.Service;
using LANBERO.Subscriptions.Plans.Providers.Converters.Interfaces;
using LANBERO.Domain.Service.Providers.Converters;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;

namespace LANBERO.Subscriptions.Plans.Providers.Converters
{
    public class ContractViewModelConverterProvider : BaseConverterProvider, IContractViewModelConverter
    {
        public ContractViewModelConverterProvider()
        {
        }
    }
}
