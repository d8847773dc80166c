using System;
using System.Threading.Tasks;
using LANBERO.Subscriptions.Plans.Contexts;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Services
{
    /// <summary>
    /// Handles access requests whenever a subscriber tries to access a certain resource.
    /// Configuration allows for the definition of the following access patterns:
    /// 1) All Access (so long as you have an Active Contract) / Used for Free Plans
    /// 2) Limit Counts (e.g. 3 only services, the next attempt would be denied)
    /// </summary>
    public class FeatureService
    {
        private readonly Data.SQL.Service.RepositoryBase<PlanFeature> featureRepo;

        /// <summary>
        /// Constructor for FeatureService.
        /// </summary>
        /// <param name="featureRepo"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public FeatureService(Data.SQL.Service.RepositoryBase<PlanFeature> featureRepo)
        {
            this.featureRepo = featureRepo ?? throw new ArgumentNullException(nameof(featureRepo));
        }

        /// <summary>
        /// verifies if this user can access the requested resource
        /// </summary>
        /// <param name="resourceLeaseContext"></param>
        /// <returns></returns>
        public async Task<bool> VerifyAccess(ResourceLeaseContext resourceLeaseContext)
        {
            // A null context denies access rather than throwing.
            if (resourceLeaseContext == null)
            {
                return false;
            }

            var resource = resourceLeaseContext.Resource;
            var result = await this.featureRepo.GetAsync(x => x.PlanId == resourceLeaseContext.PlanId && x.Resource == resource);
            if (!result.Succeeded)
            {
                return false; // Handle feature not found
            }

            var planFeature = result.Data;

            // A limits feature counts only with a ResourceLimitLeaseContext; with any other
            // context it falls through and access is denied.
            if (planFeature is LimitsFeatureConfig limitsFeature && resourceLeaseContext is ResourceLimitLeaseContext limitLeaseContext)
            {
                int? maxCount = limitsFeature.MaximumLimit;
                int currentCount = limitLeaseContext.CurrentCount;

                // With a null MaximumLimit this comparison is false, so an unset limit denies
                // access. With a limit of 3, counts 0 to 2 pass and 3 is denied.
                return maxCount > currentCount;
            }

            // Access features always grant; no contract status is checked here.
            if (planFeature is AccessFeatureConfig)
            {
                return true;
            }

            // Any other feature type is denied.
            return false;
        }
    }
}
