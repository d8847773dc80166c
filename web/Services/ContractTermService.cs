using DataContext.EF.Library;
using DataContext.EF.Library.Interfaces;
using System;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Services
{
    /// <summary>
    /// Contract Terms service.
    /// </summary>
    public class ContractTermService : ContractTermServiceBase<ContractTerm>
    {
        /// <summary>
        /// Constructor method.
        /// </summary>
        /// <param name="unitOfWork">Database Unit of Work object.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public ContractTermService(IUnitOfWork<EntityDatabaseContext> unitOfWork) : base(unitOfWork)
        {
        }
    }
}
