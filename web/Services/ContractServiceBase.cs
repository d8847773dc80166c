using DataContext.EF.Library;
using DataContext.EF.Library.Interfaces;
using Microsoft.EntityFrameworkCore;
using System;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Services
{
    /// <summary>
    /// Defines the base Contract entity's service.
    /// </summary>
    /// <typeparam name="T"> A Contract entity or derived object</typeparam>
    public abstract class ContractServiceBase<T> : Data.SQL.Service.ServiceComponent<T>
        where T: Contract
    {
        /// <summary>
        /// Constructor method.
        /// </summary>
        /// <param name="unitOfWork">Database Unit of Work object.</param>
        /// <exception cref="ArgumentNullException"></exception>
        protected ContractServiceBase(IUnitOfWork<EntityDatabaseContext> unitOfWork) : base(unitOfWork)
        {
        }

        /// <summary>
        /// Retrieves the EF DbSet Entity
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <returns></returns>
        public DbSet<TEntity> GetDbSet<TEntity>() where TEntity : class
        {
            // TEntity is constrained only to class, not to T, so callers can request sets of other
            // entity types through a contract service. Calling base avoids recursion into this
            // same method.
            return base.GetDbSet<TEntity>();
        }
    }
}
