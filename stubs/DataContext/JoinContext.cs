// Stand-in for DataContext.EF.Library.Models: a left join of fetched rows with an inner query, matched by key;
// a row without a match is joined with an empty TInner.
using System.Linq.Expressions;

namespace DataContext.EF.Library.Models;

public abstract class JoinContextBase<T>
{
    public abstract List<T> Join(List<T> outer);
}

public class JoinContext<T, TInner, TKey, TResult> : JoinContextBase<T>
    where TInner : new()
{
    public Func<T, TKey> OuterSelector { get; set; }
    public Expression<Func<TInner, TKey>> InnerSelector { get; set; }
    public Func<T, TResult, T> ResultSelector { get; set; }
    public IQueryable<TInner> InnerList { get; set; }
    public Func<TInner, TResult> Joinselector { get; set; }

    public override List<T> Join(List<T> outer)
    {
        var keys = outer.Select(OuterSelector).ToList();
        var matches = Expression.Lambda<Func<TInner, bool>>(
            Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), [typeof(TKey)], Expression.Constant(keys), InnerSelector.Body),
            InnerSelector.Parameters);
        var inner = InnerList.Where(matches).ToLookup(InnerSelector.Compile());
        return outer.Select(x => ResultSelector(x, inner[OuterSelector(x)].DefaultIfEmpty(new TInner()).Select(Joinselector).First())).ToList();
    }
}
