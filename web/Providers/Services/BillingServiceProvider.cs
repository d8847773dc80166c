using System.Threading.Tasks;
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using LANBERO.Subscriptions.Plans.Services;
using ServiceUtility.Models;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.Providers.Services.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Helpers;

namespace  LANBERO.Subscriptions.Plans.Providers.Services;
public class BillingServiceProvider:IBillingServiceProvider
{
    private readonly ContractService contractService;
    public BillingServiceProvider(
        ContractService contractService
    )
    {
            this.contractService = contractService ?? throw new ArgumentNullException(nameof(contractService));
        }

    public async Task<ServiceResult<Contract>> Get()
    {
        System.Linq.Expressions.Expression<System.Func<Contract,bool>> filterExpression = x => true;
        var p = Data.SQL.Client.Operations.FetchSingleOperation<Subscriptions.Plans.SQL.Entities.Contract>.BuildParameter(new DataContext.Shared.Library.CRUD.CRUDRepositoryParameter<Subscriptions.Plans.SQL.Entities.Contract>()
        {
            JoinContext = ContractJoinContextHelper.JoinContext<Subscriptions.Plans.SQL.Entities.Contract>(contractService),
            Filter = filterExpression,
            OrderBy = x => x.OrderByDescending(y => y.CreatedAtUTC),
            Include = x=> x.Include(y =>y.Plan),
        });
         return await contractService.GetAsync(p);
        
    }

        public async Task<ServiceResult<Contract>> GetForCancelling()
        {
            System.Linq.Expressions.Expression<System.Func<Contract, bool>> filterExpression = x => (int)x.ContractStatusId != 2 && (int)x.ContractStatusId != 4;
            var p = Data.SQL.Client.Operations.FetchSingleOperation<Subscriptions.Plans.SQL.Entities.Contract>.BuildParameter(new DataContext.Shared.Library.CRUD.CRUDRepositoryParameter<Subscriptions.Plans.SQL.Entities.Contract>()
            {
                JoinContext = ContractJoinContextHelper.JoinContext<Subscriptions.Plans.SQL.Entities.Contract>(contractService),
                Filter = filterExpression,
                OrderBy = x => x.OrderByDescending(y => y.CreatedAtUTC)
            });
            return await contractService.GetAsync(p);

        }

        public async Task<ServiceResult<Contract>> GetForRestore()
        {
            System.Linq.Expressions.Expression<System.Func<Contract, bool>> filterExpression = x => (int)x.ContractStatusId == 4;
            var p = Data.SQL.Client.Operations.FetchSingleOperation<Subscriptions.Plans.SQL.Entities.Contract>.BuildParameter(new DataContext.Shared.Library.CRUD.CRUDRepositoryParameter<Subscriptions.Plans.SQL.Entities.Contract>()
            {
                JoinContext = ContractJoinContextHelper.JoinContext<Subscriptions.Plans.SQL.Entities.Contract>(contractService),
                Filter = filterExpression,
                OrderBy = x => x.OrderByDescending(y => y.CreatedAtUTC)
            });
            return await contractService.GetAsync(p);

        }

        public async Task<ServiceResult<Contract>> GetForUpdate()
        {
            System.Linq.Expressions.Expression<System.Func<Contract, bool>> filterExpression = x => (int)x.ContractStatusId != 2 && (int)x.ContractStatusId != 4;
            var p = Data.SQL.Client.Operations.FetchSingleOperation<Subscriptions.Plans.SQL.Entities.Contract>.BuildParameter(new DataContext.Shared.Library.CRUD.CRUDRepositoryParameter<Subscriptions.Plans.SQL.Entities.Contract>()
            {
                Filter = filterExpression,
                Include = x => x.Include(y => y.ContractTerms.Where(x => x.EndDate == x.Contract.NextRenewDate)).ThenInclude(y => y.Plan),
                OrderBy = x => x.OrderByDescending(y => y.CreatedAtUTC)
            });
            var contractRecord= await contractService.GetAsync(p);

            if(contractRecord.Data != null)
            {
                if (contractRecord.Data.ContractTerms?.Count() > 0)
                {
                contractRecord.Data.CurrentTerm = contractRecord.Data.ContractTerms
                    .FirstOrDefault(x => x.EndDate == x.Contract.NextRenewDate);
                }
            }
            return contractRecord;
        }

}
