// Stand-in for Galralin's repositories and their EF Core base.
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Ixtetor.Galralin.Domain.Repositories;

public interface IRepository<TEntity, TKey>
{
    Task<TEntity> GetAsync(TKey id);
    Task<TEntity> InsertAsync(TEntity entity);
    Task<TEntity> UpdateAsync(TEntity entity);
    Task DeleteAsync(TKey id);
}

public class EntityNotFoundException(Type entityType, object id) : Exception($"There is no {entityType.Name} with id {id}.");

public abstract class EfCoreRepository<TDbContext, TEntity, TKey>(TDbContext dbContext) : IRepository<TEntity, TKey>
    where TDbContext : DbContext
    where TEntity : class
{
    protected DbSet<TEntity> DbSet => dbContext.Set<TEntity>();

    public virtual async Task<TEntity> GetAsync(TKey id)
    {
        return await DbSet.FindAsync(id) ?? throw new EntityNotFoundException(typeof(TEntity), id);
    }

    public virtual async Task<TEntity> InsertAsync(TEntity entity)
    {
        DbSet.Add(entity);
        return await UpdateAsync(entity);
    }

    public virtual async Task<TEntity> UpdateAsync(TEntity entity)
    {
        await dbContext.SaveChangesAsync();
        return entity;
    }

    public virtual async Task DeleteAsync(TKey id)
    {
        DbSet.Remove(await GetAsync(id));
        await dbContext.SaveChangesAsync();
    }
}
