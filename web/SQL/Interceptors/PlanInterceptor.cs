/*
 * Intercepts Entity Framework Core saves. Only the asynchronous SavingChangesAsync path does any
 * work: before the save runs, it stamps a fresh RowNum on each SubscriptionPlan that is being
 * added or modified. Every other hook passes its result through unchanged, so a synchronous
 * SaveChanges leaves RowNum as it was.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.SQL.Interceptors
{
    public class PlanInterceptor : ISaveChangesInterceptor
    {
        public void SaveChangesFailed(DbContextErrorEventData eventData)
        {
        }

        public async Task SaveChangesFailedAsync(DbContextErrorEventData eventData, CancellationToken cancellationToken = default)
        {
            // Awaits a task that has already finished, so the failure hook has no effect.
            await Task.Delay(0);
        }

        public int SavedChanges(SaveChangesCompletedEventData eventData, int result)
        {
            return result;
        }

        public ValueTask<int> SavedChangesAsync(SaveChangesCompletedEventData eventData, int result, CancellationToken cancellationToken = default)
        {
            return ValueTask.FromResult(result);
        }

        public InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
        {
            return result;
        }

        public ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
        {
            // Walks every tracked entry, not just plans; entries that are not plans fail the cast
            // and are skipped.
            foreach (var entry in eventData.Context.ChangeTracker.Entries())
            {
                if (entry.State == EntityState.Modified || entry.State == EntityState.Added)
                {
                    // RowNum becomes the eight bytes of the current UTC time in DateTime binary
                    // form, in the machine's byte order.
                    var entity = entry.Entity as SubscriptionPlan;
                    if (entity is not null)
                        entity.RowNum = BitConverter.GetBytes(DateTime.UtcNow.ToBinary());
                }
            }

            // Returns the incoming result unchanged, so the save goes ahead normally.
            return ValueTask.FromResult(result);
        }
    }
}
