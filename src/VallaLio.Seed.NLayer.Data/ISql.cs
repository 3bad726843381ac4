/*
 * Raw SQL against the context's database. Values fill the placeholders @p0, @p1 and so on, in
 * order. Queries either map result columns onto TEntity by name or return scalars such as int or
 * string, and commands return the number of rows affected. The ISqlPassThrough overloads take
 * their SQL from the object, which also receives the values. The generic ones require a
 * parameterless constructor.
 */
using System.Collections.Generic;

namespace VallaLio.Seed.NLayer.Data
{
    /// <summary>
    /// Raw SQL against the database, with the values as parameters.
    /// </summary>
    public interface ISql
    {
        IEnumerable<TEntity> ExecuteQuery<TEntity>(string sqlQuery, params object[] parameters);

        IEnumerable<TEntity> ExecuteQuery<TEntity>(ISqlPassThrough sqlPassThrough, params object[] parameters);

        IEnumerable<TEntity> ExecuteQuery<TEntity, TSqlPassThrough>(params object[] parameters) where TSqlPassThrough : ISqlPassThrough, new();

        int ExecuteCommand(string sqlCommand, params object[] parameters);

        int ExecuteCommand(ISqlPassThrough sqlPassThrough, params object[] parameters);

        int ExecuteCommand<TSqlPassThrough>(params object[] parameters) where TSqlPassThrough : ISqlPassThrough, new();

        IEnumerable<TEntity> ExecuteQueryWithTimeout<TEntity>(string sqlQuery, int commandTimeout, params object[] parameters);

        IEnumerable<TEntity> ExecuteQueryWithTimeout<TEntity>(ISqlPassThrough sqlPassThrough, int commandTimeout, params object[] parameters);

        IEnumerable<TEntity> ExecuteQueryWithTimeout<TEntity, TSqlPassThrough>(int commandTimeout, params object[] parameters) where TSqlPassThrough : ISqlPassThrough, new();

        /// <summary>
        /// The timeout applies to that one call, and the context's previous CommandTimeout is back
        /// in place afterwards.
        /// </summary>
        int ExecuteCommandWithTimeout(string sqlCommand, int commandTimeout, params object[] parameters);

        int ExecuteCommandWithTimeout(ISqlPassThrough sqlPassThrough, int commandTimeout, params object[] parameters);

        int ExecuteCommandWithTimeout<TSqlPassThrough>(int commandTimeout, params object[] parameters) where TSqlPassThrough : ISqlPassThrough, new();
    }
}
