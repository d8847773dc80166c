// Stand-in for DataContext.Shared.Library: what a repository query filters, orders, includes and joins,
// and the mapping of a service result's data.
using System.Linq.Expressions;
using DataContext.EF.Library.Models;
using ServiceUtility.Models;

namespace DataContext.Shared.Library.CRUD
{
    public class CRUDRepositoryParameter<T>
    {
        public Expression<Func<T, bool>> Filter { get; set; }
        public Func<IQueryable<T>, IOrderedQueryable<T>> OrderBy { get; set; }
        public Func<IQueryable<T>, IQueryable<T>> Include { get; set; }
        public JoinContextBase<T> JoinContext { get; set; }
    }
}

namespace DataContext.Shared.Library.Extensions
{
    public static class ServiceResultExtensions
    {
        public static ServiceResult<TResult> CloneFrom<T, TResult>(this ServiceResult<T> result, Func<T, TResult> mapper)
            => result.CloneTo(result.Data is null ? default : mapper(result.Data));

        public static ServiceResult<List<TResult>> CloneFromList<T, TResult>(this ServiceResult<List<T>> result, Func<T, TResult> mapper)
            => result.CloneTo(result.Data?.Select(mapper).ToList());
    }
}
