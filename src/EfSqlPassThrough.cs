using System.Collections.Generic;

namespace VallaLio.Seed.NLayer.Data.EntityFramework
{
    /// <summary>
    /// Supplies raw SQL through LoadSql and runs it against any context that also implements ISql.
    /// </summary>
    public abstract class EfSqlPassThrough : ISqlPassThrough
    {
        protected abstract string LoadSql(params object[] loadArgs);


        /// <summary>
        /// The arguments are passed to LoadSql, and are used as query parameters when the SQL is
        /// executed.
        /// </summary>
        public virtual string Sql(params object[] sqlArgs)
        {
            return LoadSql(sqlArgs);
        }

        public IEnumerable<TEntity> ExecuteWithTimeout<TEntity>(IDataContext context, int commandTimeout, params object[] parameters)
        {
            return ((ISql)context).ExecuteQueryWithTimeout<TEntity>(Sql(parameters), commandTimeout, parameters);
        }

        public IEnumerable<TEntity> Execute<TEntity>(IDataContext context, params object[] parameters)
        {
            return ((ISql)context).ExecuteQuery<TEntity>(Sql(parameters), parameters);
        }
    }
}
