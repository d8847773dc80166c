/*
 * Exposes HTTP endpoints to list, create, delete and patch plan features, and each endpoint first
 * asks the session authorization whether plan management is allowed, answering 401 if not. Create
 * and patch take a loosely typed JSON body with a featureType header, which GetPlanFeature turns
 * into a Limits or Access config model; a null model becomes 400. Create runs the insert inside a
 * repository transaction. Patch builds a JSON Patch document from the parsed model, applies it to
 * the stored entity, then reads the entity again to return it.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using ServiceUtility.Models;
using LANBERO.Domain.Service.Extensions;
using LANBERO.Subscriptions.Plans.Providers.UserSession.Interfaces;
using LANBERO.Subscriptions.Plans.SQL.Configurations;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using Data.SQL.Client.Operations;
using Data.SQL.Service;
using DataContext.Shared.Library.CRUD;

namespace LANBERO.Subscriptions.Plans.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class PlansFeatureController : ControllerBase
    {
        private readonly ISessionAuthorization sessionAuthorization;
        private readonly RepositoryBase<PlanFeature> planFeatureRepo;

        public PlansFeatureController(ISessionAuthorization sessionAuthorization,
            RepositoryBase<PlanFeature> planFeatureRepo)
        {
            // Both dependencies are required, so construction fails at once rather than on the
            // first request.
            this.sessionAuthorization = sessionAuthorization ?? throw new ArgumentNullException(nameof(sessionAuthorization));
            this.planFeatureRepo = planFeatureRepo ?? throw new ArgumentNullException(nameof(planFeatureRepo));
        }

        [HttpGet("{id}")]
        [Produces("application/json")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(401)]
        public virtual async Task<IActionResult> Get([FromRoute]Guid id)
        {
            if (!sessionAuthorization.CanManagePlans())
            {
                return Unauthorized();
            }

            // The route id is matched against PlanId, so this returns the features of one plan,
            // ordered by Resource; the 20 is passed to BuildParameter as given.
            var parameter = FetchManyOperation<PlanFeature>.BuildParameter(new CRUDRepositoryParameter<PlanFeature>()
            {
                Filter = x => x.PlanId == id,
                OrderBy = x => x.OrderBy(y => y.Resource),
            },20);

            var features = await planFeatureRepo.GetManyAsync(parameter);

            return Ok(features);
        }

        [HttpPost]
        [Produces("application/json")]
        [Consumes("application/json")]
        [ProducesResponseType(200)]
        [ProducesResponseType(201)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> Post([FromBody]dynamic requestBody, [FromHeader]string featureType, [FromHeader]Guid planId)
        {
            if (!sessionAuthorization.CanManagePlans())
            {
                return Unauthorized();
            }

            var result = new ServiceResult<PlanFeature>();

            // Get the model based on the feature type
            PlanFeature planFeature = GetPlanFeature(requestBody, featureType);

            if (planFeature == null)
            {
                return BadRequest(result.AddError(new ServiceResultError
                {
                    Code = "UI-Error",
                    Description = "No information provided",
                }));
            }
            // The plan comes from the planId header, not from the body, so a PlanId in the body is
            // overwritten.
            planFeature.PlanId = planId;

            // The transaction is obtained before the insert so that the commit below can cover it.
            var transaction = await planFeatureRepo.GetTransaction();

            // Add the feature to the plan
            var createPlanFeature = await planFeatureRepo.CreateAsync(planFeature);
            
            if (createPlanFeature.Succeeded)
            {
                // The transaction is committed only when creation succeeded.
                await transaction.CommitAsync();
            }

            // The result is sent with 200 whether or not creation succeeded, so callers must check
            // its Succeeded flag.
            result = createPlanFeature.CloneTo(planFeature);
            return Ok(result);
        }
        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete([FromRoute] Guid id)
        {
            if (!sessionAuthorization.CanManagePlans())
            {
                return Unauthorized();
            }
            var operationResult = await planFeatureRepo.DeleteAsync(id);
            // The delete outcome is returned with 200 in every case, including a failed delete.
            return Ok(operationResult);
        }
        [HttpPatch("{id}")]
        public async Task<IActionResult> JsonPatch([FromRoute] Guid id, [FromBody] dynamic requestBody, [FromHeader]string featureType, [FromHeader]Guid planId)
        {
            // Not Authorized
            if (!sessionAuthorization.CanManagePlans()) { return Unauthorized(); }

            // Getting the relevant model based on the feature type passed in
            var model = GetPlanFeature(requestBody, featureType);

            // Bad Request due to no type being passed in
            if (model == null) { return BadRequest(); }

            // Get the current feature details with the given ID
            var featureResult = await planFeatureRepo.GetAsync(x => x.Id == id);

            // Patching the stored feature with the fields allowed for its feature type
            var patchResult = await planFeatureRepo.PatchAsync(featureResult.Data, GetPatchDocument(model));
            // Because requestBody is dynamic, model is also dynamic, so the call to
            // GetPatchDocument picks its overload at runtime from the model's real type (Limits or
            // Access); a failed patch is returned with 200.
            if (!patchResult.Succeeded) { return Ok(patchResult); }

            // The entity is read again so the response shows the stored state after the patch, not
            // the submitted values.
            featureResult = await planFeatureRepo.GetAsync(x => x.Id == id);
            return Ok(featureResult);
        }

        private static JsonPatchDocument<PlanFeature> GetPatchDocument(LimitsFeatureConfig config)
        {
            var patchDocument = new JsonPatchDocument<PlanFeature>();
            patchDocument.Replace(x => x.FeatureTitle, config.FeatureTitle);
            // The cast inside the expression lets the patch path reach a property that is declared
            // only on the derived config type.
            patchDocument.Replace(x => ((LimitsFeatureConfig)x).MaximumLimit, config.MaximumLimit);
            patchDocument.Replace(x => x.Resource, config.Resource);
            // The Test operation requires the stored Version to equal the submitted one, so a
            // client working from an old version does not overwrite newer data.
            patchDocument.Test(x => x.Version, config.Version);

            return patchDocument;
        }

        private static JsonPatchDocument<PlanFeature> GetPatchDocument(AccessFeatureConfig config)
        {
            var patchDocument = new JsonPatchDocument<PlanFeature>();
            patchDocument.Replace(x => x.FeatureTitle, config.FeatureTitle);
            patchDocument.Replace(x => x.Resource, config.Resource);
            // Unlike the Limits document, this one replaces AccessLevel instead of MaximumLimit;
            // the title, resource and version test are the same.
            patchDocument.Replace(x => ((AccessFeatureConfig)x).AccessLevel, config.AccessLevel);
            patchDocument.Test(x => x.Version, config.Version);

            return patchDocument;
        }

        private PlanFeature GetPlanFeature(object requestBody, string featureType)
        {
            PlanFeature planFeature =  null;
            if(string.IsNullOrWhiteSpace(featureType))
            {
                return null;
            }

            // The switch compares strings exactly, so "limits" or "ACCESS" fall to the default and
            // return null.
            switch (featureType)
            {
                case "Limits":
                    planFeature = this.GetModel<LimitsFeatureConfig>(requestBody);

                    if (planFeature != null)
                    {
                        // FeatureType is set only after GetModel succeeded, since a null model has
                        // nowhere to hold it.
                        planFeature.FeatureType = new LimitFeature();
                    }
                    break;
                case "Access":
                    planFeature = this.GetModel<AccessFeatureConfig>(requestBody);

                    if (planFeature != null)
                    {
                        planFeature.FeatureType = new AccessFeature();
                    }
                    break;
                default:
                    break;
            }

            return planFeature;
        }
    }
}
