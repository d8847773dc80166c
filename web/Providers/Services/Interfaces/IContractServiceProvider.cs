/*
 * Adds a contract from its view model and returns the payment session for it: the contract id and
 * the price to charge.
 */
using System.Threading.Tasks;
using ServiceUtility.Models;
using LANBERO.Subscriptions.Plans.ViewModels;

namespace LANBERO.Subscriptions.Plans.Providers.Services.Interfaces
{
    public interface IContractServiceProvider
    {
        Task<ServiceResult<PaymentSessionViewModel>> AddContract(ContractViewModel model);
    }
}
