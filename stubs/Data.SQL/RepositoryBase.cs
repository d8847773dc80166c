// Stand-in for Data.SQL.Service: the repository over EF Core that every service of the project builds on.
using System.Linq.Expressions;
using Data.SQL.Client.Operations;
using Data.SQL.Entity;
using DataContext.EF.Library;
using DataContext.EF.Library.Interfaces;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using ServiceUtility.Models;

namespace Data.SQL.Service;

public class RepositoryBase<T> where T : ConcurrencyEntityBase
{
    protected readonly IUnitOfWork<EntityDatabaseContext> unitOfWork;

    public RepositoryBase(IUnitOfWork<EntityDatabaseContext> unitOfWork)
    {
        this.unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
    }

    private DbSet<T> Set => unitOfWork.Context.Set<T>();

    public Task<IDbContextTransaction> GetTransaction() => unitOfWork.GetTransaction();

    public virtual Task<ServiceResult<T>> GetAsync(Expression<Func<T, bool>> filter) => GetAsync(filter, null);

    public async Task<ServiceResult<T>> GetAsync(Expression<Func<T, bool>> filter, Func<IQueryable<T>, IQueryable<T>> include)
        => Found(await (include?.Invoke(Set) ?? Set).FirstOrDefaultAsync(filter));

    public async Task<ServiceResult<T>> GetAsync(FetchSingleOperation<T> operation) => Found((await FetchAsync(operation)).FirstOrDefault());

    public async Task<ServiceResult<List<T>>> GetAsync(FetchPagedOperation<T> operation) => new() { Data = await FetchAsync(operation), Succeeded = true };

    public async Task<ServiceResult<List<T>>> GetManyAsync(FetchManyOperation<T> operation) => new() { Data = await FetchAsync(operation), Succeeded = true };

    public async Task<ServiceResult<Guid>> CreateAsync(T entity)
    {
        entity.Id = Guid.NewGuid();
        entity.CreatedAtUTC = DateTime.UtcNow;
        var entry = Set.Add(entity);
        return await SaveAsync(entity.Id, () => entry.State = EntityState.Detached);
    }

    public async Task<ServiceResult<bool>> PatchAsync(T entity, JsonPatchDocument<T> patch)
    {
        if (entity is null) return NotFound<bool>();
        var result = new ServiceResult<bool>();
        patch.ApplyTo(entity, error => result.AddError(new ServiceResultError { Code = "Patch-Error", Description = error.ErrorMessage }));
        var entry = unitOfWork.Context.Entry(entity);
        void Revert()
        {
            entry.CurrentValues.SetValues(entry.OriginalValues);
            entry.State = EntityState.Unchanged;
        }
        if (result.Errors.Count > 0)
        {
            Revert();
            return result;
        }
        entity.Version++;
        return await SaveAsync(true, Revert);
    }

    public async Task<ServiceResult<bool>> DeleteAsync(Guid id)
    {
        var entity = await Set.FindAsync(id);
        if (entity is null) return NotFound<bool>();
        var entry = Set.Remove(entity);
        return await SaveAsync(true, () => entry.State = EntityState.Unchanged);
    }

    private async Task<List<T>> FetchAsync(FetchOperation<T> operation)
    {
        var parameter = operation.Parameter;
        var query = parameter.Include?.Invoke(Set) ?? Set;
        if (parameter.Filter != null) query = query.Where(parameter.Filter);
        if (parameter.OrderBy != null) query = parameter.OrderBy(query);
        var list = await query.Skip(operation.Skip).Take(operation.Take).ToListAsync();
        return parameter.JoinContext?.Join(list) ?? list;
    }

    private static ServiceResult<T> Found(T data) => data is null ? NotFound<T>() : new ServiceResult<T> { Data = data, Succeeded = true };

    private static ServiceResult<TData> NotFound<TData>()
        => new ServiceResult<TData>().AddError(new ServiceResultError { Code = "Not-Found", Description = $"{typeof(T).Name} not found" });

    private async Task<ServiceResult<TData>> SaveAsync<TData>(TData data, Action revert)
    {
        try
        {
            await unitOfWork.Context.SaveChangesAsync();
            return new ServiceResult<TData> { Data = data, Succeeded = true };
        }
        catch (DbUpdateException exception)
        {
            revert();
            return new ServiceResult<TData>().AddError(new ServiceResultError { Code = exception.GetType().Name, Description = exception.InnerException?.Message ?? exception.Message });
        }
    }
}

public abstract class ServiceComponent<T> : RepositoryBase<T> where T : ConcurrencyEntityBase
{
    protected ServiceComponent(IUnitOfWork<EntityDatabaseContext> unitOfWork) : base(unitOfWork)
    {
    }

    protected DbSet<TEntity> GetDbSet<TEntity>() where TEntity : class => unitOfWork.Context.Set<TEntity>();
}
