using DataContext.EF.Library;
using DataContext.EF.Library.Interfaces;
using System;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Services
{
    /// <summary>
    /// Defines the base contract term entity's service.
    /// </summary>
    /// <typeparam name="T">A Contract Term entity or derived object</typeparam>
    public abstract class ContractTermServiceBase<T> : Data.SQL.Service.ServiceComponent<T>
        where T:ContractTerm
    {
        /// <summary>
        /// Constructor method.
        /// </summary>
        /// <param name="unitOfWork">Database Unit of Work object.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public ContractTermServiceBase(IUnitOfWork<EntityDatabaseContext> unitOfWork) : base(unitOfWork)
        {
        }
    }
}
