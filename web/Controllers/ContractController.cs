/*
 * Exposes contract endpoints under api/Contract: two reads gated by the plan-management permission
 * and one create gated by the subscribe permission. Reads go through contractService, and
 * contractViewModelMapper turns each entity into a view model inside CloneFrom or CloneFromList.
 * Creation parses a loosely typed body with the converter's JSON converters, stamps start and
 * renewal dates, and hands the model to contractServiceProvider. It then reads the stored contract
 * back to return its Guid key.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using ServiceUtility.Models;
using Data.SQL.Entity;
using Utilities;
using Data.SQL.Client.Operations;
using DataContext.Shared.Library.CRUD;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;
using LANBERO.Subscriptions.Plans.Services;
using LANBERO.Subscriptions.Plans.Providers.Converters.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Services.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Helpers;
using LANBERO.Domain.Service.Extensions;
using LANBERO.Subscriptions.Plans.Providers.Mappers.Interfaces;
using LANBERO.Subscriptions.Plans.Enums;
using LANBERO.Subscriptions.Plans.Providers.UserSession.Interfaces;
using DataContext.Shared.Library.Extensions;

namespace LANBERO.Subscriptions.Plans.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class ContractController : ControllerBase
    {
        /// <summary>
        /// contractService serves the reads and the post-create lookup, while
        /// contractServiceProvider performs the insert.
        /// </summary>
        private readonly ContractService contractService;
        private readonly IContractServiceProvider contractServiceProvider;
        private readonly IContractViewModelConverter contractViewModelConverter;
        private readonly IContractViewModelMapper contractViewModelMapper;
        private readonly ISessionAuthorization sessionAuthorization;

        public ContractController(
            ContractService contractService,
            IContractServiceProvider contractServiceProvider,
            IContractViewModelConverter contractViewModelConverter,
            IContractViewModelMapper contractViewModelMapper,
            ISessionAuthorization sessionAuthorization)
        {
            this.contractService = contractService ?? throw new ArgumentNullException(nameof(contractService));
            this.contractServiceProvider = contractServiceProvider ?? throw new ArgumentNullException(nameof(contractServiceProvider));
            this.contractViewModelConverter = contractViewModelConverter ?? throw new ArgumentNullException(nameof(contractViewModelConverter));
            this.contractViewModelMapper = contractViewModelMapper ?? throw new ArgumentNullException(nameof(contractViewModelMapper));
            this.sessionAuthorization = sessionAuthorization ?? throw new ArgumentNullException(nameof(sessionAuthorization));
        }

        [HttpGet("{id}")]
        [Produces("application/json")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(401)]
        
        public virtual async Task<IActionResult> Get([FromRoute]Guid id)
        {
            // A caller without plan-management rights gets 400 here, whereas the list endpoint
            // answers 401 for the same check.
            if (!sessionAuthorization.CanManagePlans())
            {
                return BadRequest();
            }
            // Whatever the service result holds is wrapped and returned with status 200.
            var result = await contractService.GetAsync(x => x.Id == id, null);
            return Ok(result.CloneFrom(contractViewModelMapper.Map));
        }

        [HttpGet]
        [Produces("application/json")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(401)]
        public virtual async Task<IActionResult> Get([FromQuery]int? page , [FromQuery] string filter) 
        {
            if (!sessionAuthorization.CanManagePlans())
            {
                return Unauthorized();
            }
            // x => true matches every contract; rows come newest CreatedAtUTC first, with Plan
            // eagerly included.
            CRUDRepositoryParameter<Contract> crudParameters = new CRUDRepositoryParameter<Contract>();
            crudParameters.JoinContext = ContractJoinContextHelper.JoinContext<Contract>(contractService);
            crudParameters.Filter = x => true;
            crudParameters.OrderBy = x => x.OrderByDescending(y => y.CreatedAtUTC);
            crudParameters.Include = x => x.Include(y => y.Plan);

            // Page size is fixed at 20 and a missing page means page 1, so page=3 asks for the
            // third block of 20 ordered contracts.
            var result = await contractService.GetAsync(FetchPagedOperation<Contract>
                                          .BuildParameter(crudParameters, page ?? 1, 20));
            return Ok(result.CloneFromList(contractViewModelMapper.Map));
        }

        [HttpPost]
        [Produces("application/json")]
        [Consumes("application/json")]
        [ProducesResponseType(200)]
        [ProducesResponseType(201)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> Post([FromBody] object requestBody)
        {
            if (!sessionAuthorization.CanSubscribe())
            {
                return Unauthorized();
            }
            ServiceResult<Guid> result = new ServiceResult<Guid>();
            // GetModel deserializes the untyped body with the contract converters; a null model
            // means nothing usable was sent, and the caller gets 400 with a UI-Error entry.
            var contractModel = this.GetModel<ContractViewModel>(requestBody, contractViewModelConverter.GetConverters());
            if (contractModel is null)
                return BadRequest(result.AddError(new ServiceResultError()
                {
                    Code = "UI-Error",
                    Description = "No information provided"
                }));

            // Any client-supplied start date is overwritten with the current UTC instant.
            contractModel.StartDate = DateTimeOffset.UtcNow;
            // Yearly billing renews one year later and every other billing type one month later;
            // AddMonths clamps to the month's last day, so a start on the 31st renews on the 30th
            // of a 30-day month.
            contractModel.NextRenewDate = contractModel.BillingTypeId == BillingTypeId.Yearly ? contractModel.StartDate.Value.AddYears(1): contractModel.StartDate.Value.AddMonths(1);
            var response = await contractServiceProvider.AddContract(contractModel);
            // The provider's response carries the business ContractId rather than the Guid key, so
            // the row is fetched again to learn its Id; if it is not found, Guid.Empty is
            // returned.
            var created = await contractService.GetAsync(x => x.ContractId == response.Data.ContractId);
            result = response.CloneTo(created.Data?.Id ?? Guid.Empty);
            return Ok(result);
        }
    }
}
