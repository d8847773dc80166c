// Stand-in for DataContext.EF.Library: the EF Core context, and the unit of work through which one request's
// repositories and services share one context and one transaction.
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace DataContext.EF.Library
{
    public class EntityDatabaseContext : DbContext
    {
        // The assembly that holds the program's IEntityTypeConfiguration classes; the start sets it.
        public static Assembly ConfigurationAssembly { get; set; }

        public EntityDatabaseContext(DbContextOptions<EntityDatabaseContext> options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder) => modelBuilder.ApplyConfigurationsFromAssembly(ConfigurationAssembly);
    }
}

namespace DataContext.EF.Library.Interfaces
{
    public interface IUnitOfWork<TContext> where TContext : DbContext
    {
        TContext Context { get; }

        Task<IDbContextTransaction> GetTransaction();
    }

    public class UnitOfWork<TContext> : IUnitOfWork<TContext> where TContext : DbContext
    {
        public UnitOfWork(TContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public TContext Context { get; }

        public async Task<IDbContextTransaction> GetTransaction() => Context.Database.CurrentTransaction ?? await Context.Database.BeginTransactionAsync();
    }
}
