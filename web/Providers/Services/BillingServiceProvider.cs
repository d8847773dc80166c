/*
 * Fetches one contract through the injected contract service, always taking the most recently
 * created match. Four selections are offered: any status, cancellable, awaiting restore, and
 * updatable. Each method builds a single-fetch parameter from a filter, a newest-first ordering
 * and optional joins or includes, then passes it to the same GetAsync call. GetForUpdate also sets
 * CurrentTerm on the returned contract from its loaded terms.
 */
using System.Threading.Tasks;
using System;
using System.Linq;
using Data.SQL.Client.Operations;
using DataContext.Shared.Library.CRUD;
using Microsoft.EntityFrameworkCore;
using LANBERO.Subscriptions.Plans.Enums;
using LANBERO.Subscriptions.Plans.Services;
using ServiceUtility.Models;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.Providers.Services.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Helpers;

namespace LANBERO.Subscriptions.Plans.Providers.Services;
public class BillingServiceProvider:IBillingServiceProvider
{
    /// <summary>
    /// The contract service both supplies the join context and runs every fetch.
    /// </summary>
    private readonly ContractService contractService;
    public BillingServiceProvider(
        ContractService contractService
    )
    {
            // A null service fails construction, so no fetch ever dereferences it.
            this.contractService = contractService ?? throw new ArgumentNullException(nameof(contractService));
        }

    public async Task<ServiceResult<Contract>> Get()
    {
        // The filter accepts every row, so the newest-first ordering alone picks the contract, and
        // its plan is loaded with it.
        var parameter = FetchSingleOperation<Contract>.BuildParameter(new CRUDRepositoryParameter<Contract>()
        {
            JoinContext = ContractJoinContextHelper.JoinContext(contractService),
            Filter = x => true,
            OrderBy = x => x.OrderByDescending(y => y.CreatedAtUTC),
            Include = x=> x.Include(y =>y.Plan),
        });
         return await contractService.GetAsync(parameter);
        
    }

        /// <summary>
        /// Takes the newest contract that can still be cancelled, meaning any status except Expired
        /// or PendingCancellation.
        /// </summary>
        public async Task<ServiceResult<Contract>> GetForCancelling()
        {
            var parameter = FetchSingleOperation<Contract>.BuildParameter(new CRUDRepositoryParameter<Contract>()
            {
                JoinContext = ContractJoinContextHelper.JoinContext(contractService),
                Filter = x => x.ContractStatusId != ContractStatusId.Expired && x.ContractStatusId != ContractStatusId.PendingCancellation,
                OrderBy = x => x.OrderByDescending(y => y.CreatedAtUTC)
            });
            return await contractService.GetAsync(parameter);

        }

        /// <summary>
        /// Takes the newest contract in PendingCancellation, the one status a restore applies to.
        /// </summary>
        public async Task<ServiceResult<Contract>> GetForRestore()
        {
            var parameter = FetchSingleOperation<Contract>.BuildParameter(new CRUDRepositoryParameter<Contract>()
            {
                JoinContext = ContractJoinContextHelper.JoinContext(contractService),
                Filter = x => x.ContractStatusId == ContractStatusId.PendingCancellation,
                OrderBy = x => x.OrderByDescending(y => y.CreatedAtUTC)
            });
            return await contractService.GetAsync(parameter);

        }

        public async Task<ServiceResult<Contract>> GetForUpdate()
        {
            // Uses the same status filter as GetForUpdate's cancellation counterpart, but the
            // filtered include loads only terms whose EndDate equals the contract's NextRenewDate,
            // each with its plan.
            var parameter = FetchSingleOperation<Contract>.BuildParameter(new CRUDRepositoryParameter<Contract>()
            {
                Filter = x => x.ContractStatusId != ContractStatusId.Expired && x.ContractStatusId != ContractStatusId.PendingCancellation,
                Include = x => x.Include(y => y.ContractTerms.Where(x => x.EndDate == x.Contract.NextRenewDate)).ThenInclude(y => y.Plan),
                OrderBy = x => x.OrderByDescending(y => y.CreatedAtUTC)
            });
            var contractRecord= await contractService.GetAsync(parameter);

            // A null Data means no contract matched, and the result is returned untouched.
            if(contractRecord.Data != null)
            {
                // If ContractTerms is null, the comparison is null > 0, which is false. An empty
                // filtered set also fails it. In both cases CurrentTerm stays unset.
                if (contractRecord.Data.ContractTerms?.Count() > 0)
                {
                // The first term ending on the renewal date becomes CurrentTerm. The include
                // already limited the terms to those, so any loaded term qualifies.
                contractRecord.Data.CurrentTerm = contractRecord.Data.ContractTerms
                    .FirstOrDefault(x => x.EndDate == x.Contract.NextRenewDate);
                }
            }
            return contractRecord;
        }

}
