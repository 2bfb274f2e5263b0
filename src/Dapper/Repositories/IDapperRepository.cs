/*
 * Contract for the convention-based repository: filtered reads of a whole table, inserts that
 * return the new id, and whole-row updates by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Saas.Dapper.Repositories
{
    public interface IDapperRepository<TEntity> where TEntity : class
    {
        Task<IEnumerable<TEntity>> GetAllAsync(Expression<Func<TEntity, bool>> predicate);
        Task<long> InsertAndGetIdAsync(TEntity entity);
        Task UpdateAsync(TEntity entity);
    }
}
