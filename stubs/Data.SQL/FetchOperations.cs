// Stand-in for Data.SQL.Client.Operations: what a repository fetches, one row, the first N, or a page.
using DataContext.Shared.Library.CRUD;

namespace Data.SQL.Client.Operations;

public abstract class FetchOperation<T>
{
    public CRUDRepositoryParameter<T> Parameter { get; init; }
    public int Skip { get; init; }
    public int Take { get; init; }
}

public class FetchSingleOperation<T> : FetchOperation<T>
{
    public static FetchSingleOperation<T> BuildParameter(CRUDRepositoryParameter<T> parameter) => new() { Parameter = parameter, Take = 1 };
}

public class FetchManyOperation<T> : FetchOperation<T>
{
    public static FetchManyOperation<T> BuildParameter(CRUDRepositoryParameter<T> parameter, int count) => new() { Parameter = parameter, Take = count };
}

public class FetchPagedOperation<T> : FetchOperation<T>
{
    public static FetchPagedOperation<T> BuildParameter(CRUDRepositoryParameter<T> parameter, int page, int pageSize)
        => new() { Parameter = parameter, Skip = (page - 1) * pageSize, Take = pageSize };
}
