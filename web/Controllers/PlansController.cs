/*
 * Serves subscription plans over HTTP. Callers can read one plan or a page of plans, create a
 * plan, or update a plan's editable fields. Each action first asks the session authorization
 * whether the caller can manage plans, and returns early when it cannot. Request bodies are read
 * into PlanViewModel instances, mapped to SubscriptionPlan entities and passed to PlanService.
 * Read results go back through the same mapper before being returned.
 */
using Data.SQL.Client.Operations;
using DataContext.Shared.Library.CRUD;
using DataContext.Shared.Library.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using ServiceUtility.Models;
using LANBERO.Domain.Service.Extensions;
using LANBERO.Subscriptions.Plans.Providers.Converters.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Mappers.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.UserSession.Interfaces;
using LANBERO.Subscriptions.Plans.Services;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;

namespace LANBERO.Subscriptions.Plans.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class PlansController : ControllerBase
    {
        /// <summary>
        /// The service, mapper, converter and authorization collaborators are supplied once through
        /// the constructor and are never reassigned.
        /// </summary>
        private readonly PlanService planService;
        private readonly IPlanViewModelMapper planViewModelMapper;
        private readonly IPlanConverter planConverter;
        private readonly ISessionAuthorization sessionAuthorization;

        public PlansController(PlanService planService, 
                                   IPlanViewModelMapper planViewModelMapper, 
                                   IPlanConverter planConverter, 
                                   ISessionAuthorization sessionAuthorization)
        {
            // Each dependency is checked here, so a missing one throws when the controller is
            // built rather than on the first request that uses it.
            this.planService = planService ?? throw new ArgumentNullException(nameof(planService));
            this.planViewModelMapper = planViewModelMapper ?? throw new ArgumentNullException(nameof(planViewModelMapper));
            this.planConverter = planConverter ?? throw new ArgumentNullException(nameof(planConverter));
            this.sessionAuthorization = sessionAuthorization ?? throw new ArgumentNullException(nameof(sessionAuthorization));
        }      

        [HttpGet("{id}")]
        [Produces("application/json")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(401)]
        public virtual async Task<IActionResult> Get(
            [FromRoute]Guid id)
        {
            if (!sessionAuthorization.CanManagePlans())
            {
                return BadRequest();
            }

            // The lookup is a predicate on Id, and the service result is returned through
            // CloneFrom with the mapper's Map as the conversion for the plan data.
            var planResult = await planService.GetAsync(x => x.Id == id);

            return Ok(planResult.CloneFrom(planViewModelMapper.Map));
        }

        [HttpGet]
        [Produces("application/json")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(401)]
        public virtual async Task<IActionResult> Get(
            [FromQuery]int? page,
            [FromQuery]string filter)
        {
            if (!sessionAuthorization.CanManagePlans())
            {
                return Unauthorized();
            }

            // The filter accepts every plan, so paging alone limits what this action returns.
            var parameter = new CRUDRepositoryParameter<SubscriptionPlan>()
            {
                Filter = x => true
            };

            // A missing page number falls back to the first page, and the page size is fixed at
            // 20. For example, page=3 asks for the third block of 20 plans.
            var operationParameter =  FetchPagedOperation<SubscriptionPlan>.BuildParameter(parameter, page ?? 1, 20);

            var plansResult = await planService.GetAsync(operationParameter);

            return Ok(plansResult.CloneFromList(planViewModelMapper.Map));
        }

        [HttpPost]
        [Produces("application/json")]
        [Consumes("application/json")]
        [ProducesResponseType(200)]
        [ProducesResponseType(201)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> Post(
            [FromBody]object requestBody)
        {
            if (!sessionAuthorization.CanManagePlans())
            {
                return Unauthorized();
            }

            var result = new ServiceResult<Guid>();

            // The untyped body is read into a PlanViewModel by the GetModel controller extension.
            // A null result means nothing usable was sent.
            var model = this.GetModel<PlanViewModel>(requestBody);

            if (model == null)
            {
                // The error is added to the still-empty ServiceResult, so the client gets the same
                // result shape as on success.
                return BadRequest(result.AddError(new ServiceResultError()
                {
                    Code = "UI-Error",
                    Description = "No information provided"
                }));
            }

            var plan = planViewModelMapper.Map(model);

            // This replaces the empty result created above, so the response body is whatever
            // ServiceResult<Guid> the service returns for the create.
            result = await planService.CreateAsync(plan);

            return Ok(result);
        }

        [HttpPatch("{id}")]
        public async Task<IActionResult> JsonPatch(
            [FromRoute] Guid id,
            [FromBody] object requestBody)
        {
            if (!sessionAuthorization.CanManagePlans())
            {
                return Unauthorized();
            }

            var model = this.GetModel<PlanViewModel>(requestBody);

            if (model == null)
            {
                return BadRequest();
            }

            // The body is mapped to an entity only to read its values. The stored plan is loaded
            // separately below, and that stored plan is what gets patched.
            var plan = planViewModelMapper.Map(model);

            var planResult = await planService.GetAsync(x => x.Id == id);

            // Only these five fields are replaced, so any other field in the body has no effect
            // through this endpoint.
            var patch = new JsonPatchDocument<SubscriptionPlan>();
            patch.Replace(x => x.PlanName, plan.PlanName);
            patch.Replace(x => x.PlanDescription, plan.PlanDescription);
            patch.Replace(x => x.IsPublic, plan.IsPublic);
            patch.Replace(x => x.IsRecommended, plan.IsRecommended);
            patch.Replace(x => x.MonthlyPrice, plan.MonthlyPrice);
            // The test operation compares the stored Version with the one the client sent, so
            // applying the patch fails when the two differ.
            patch.Test(x => x.Version, plan.Version);


            // The loaded plan's data and the patch go to the service together. Applying and saving
            // them is left to PatchAsync.
            var result = await planService.PatchAsync(planResult.Data, patch);

            return Ok(result);
        }

    }
}
