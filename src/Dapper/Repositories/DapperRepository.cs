/*
 * Generic SQLite repository that builds its SQL from the entity type by convention: the table name
 * is the type name plus "s", and the columns are its public properties. Each call opens its own
 * connection from the "Default" connection string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

namespace Saas.Dapper.Repositories
{
    public class DapperRepository<TEntity> : IDapperRepository<TEntity> where TEntity : class
    {
        /// <summary>
        /// For example, User maps to Users and WeixinTicketData maps to WeixinTicketDatas.
        /// </summary>
        private static readonly string Table = typeof(TEntity).Name + "s";
        /// <summary>
        /// Id is excluded from the column lists: inserts leave it to the database, and updates use
        /// it only in WHERE.
        /// </summary>
        private static readonly string[] Columns = typeof(TEntity).GetProperties().Select(p => p.Name).Where(n => n != "Id").ToArray();
        private readonly string _connectionString;

        public DapperRepository(IConfiguration configuration)
        {
            _connectionString = configuration.GetConnectionString("Default");
        }

        public async Task<IEnumerable<TEntity>> GetAllAsync(Expression<Func<TEntity, bool>> predicate)
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                // Reads every row of the table and filters in memory with the compiled predicate,
                // so the expression is never translated to SQL.
                return (await connection.QueryAsync<TEntity>($"SELECT * FROM {Table}")).Where(predicate.Compile()).ToList();
            }
        }

        public async Task<long> InsertAndGetIdAsync(TEntity entity)
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                // Parameters bind by property name, and RETURNING Id hands back the new key as a
                // long.
                return await connection.ExecuteScalarAsync<long>($"INSERT INTO {Table} ({string.Join(", ", Columns)}) VALUES (@{string.Join(", @", Columns)}) RETURNING Id", entity);
            }
        }

        public async Task UpdateAsync(TEntity entity)
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                // Overwrites every non-Id column of the row whose Id matches; if no row matches,
                // nothing changes and no error is raised.
                await connection.ExecuteAsync($"UPDATE {Table} SET {string.Join(", ", Columns.Select(c => c + " = @" + c))} WHERE Id = @Id", entity);
            }
        }
    }
}
