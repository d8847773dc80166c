using DataContext.EF.Library;
using DataContext.EF.Library.Interfaces;
using System;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Services
{
    /// <summary>
    /// Contract's service.
    /// </summary>
    public class ContractService : ContractServiceBase<Contract>
    {
        /// <summary>
        /// Constructor method.
        /// </summary>
        /// <param name="unitOfWork">Database Unit of Work object.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public ContractService(IUnitOfWork<EntityDatabaseContext> unitOfWork) : base(unitOfWork)
        {
        }
    }
}
