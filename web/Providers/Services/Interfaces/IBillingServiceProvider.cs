/*
 * Fetches a contract for update, wrapped in a ServiceResult that reports success or failure.
 */
using System.Threading.Tasks;
using ServiceUtility.Models;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Providers.Services.Interfaces
{
    public interface IBillingServiceProvider
    {
        Task<ServiceResult<Contract>> GetForUpdate();
    }
}
