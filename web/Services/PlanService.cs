using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DataContext.EF.Library;
using DataContext.EF.Library.Interfaces;
using Microsoft.EntityFrameworkCore;
using ServiceUtility.Models;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Services
{
    /// <summary>
    /// Subscription plan's service.
    /// </summary>
    public class PlanService : Data.SQL.Service.ServiceComponent<SubscriptionPlan>
    {
        /// <summary>
        /// Constructor method.
        /// </summary>
        /// <param name="unitOfWork">Database Unit of Work object.</param>
        public PlanService(IUnitOfWork<EntityDatabaseContext> unitOfWork) : base(unitOfWork)
        {
        }

        /// <summary>
        /// Retrieves a plan with its features.
        /// </summary>
        public override Task<ServiceResult<SubscriptionPlan>> GetAsync(Expression<Func<SubscriptionPlan, bool>> filter)
            => GetAsync(filter, q => q.Include(x => x.Features));
    }
}
