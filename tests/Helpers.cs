/*
 * Shared test pieces: a specification, SQL pass-throughs whose SQL comes from code or from a
 * content file, and an interceptor that records command timeouts. The query and command tests hand
 * these to the context's ExecuteQuery and ExecuteCommand overloads.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;
using System.Linq.Expressions;
using VallaLio.Seed.NLayer.Domain.Specification;

namespace VallaLio.Seed.NLayer.Data.EntityFramework.Tests
{
    public class BalanceAtLeast : ISpecification<Customer>
    {
        private readonly int minimum;

        public BalanceAtLeast(int minimum)
        {
            this.minimum = minimum;
        }

        public Expression<System.Func<Customer, bool>> SatisfiedBy()
        {
            // Inclusive: with balances 1, 2 and 3 and a minimum of 2, Bob and Cid match.
            return c => c.Balance >= minimum;
        }
    }

    /// <summary>
    /// Builds its SQL from the number of values it is given: one parameter for each.
    /// </summary>
    public class CustomersNamed : EfSqlPassThrough
    {
        protected override string LoadSql(params object[] loadArgs)
        {
            // The values Bob and Cid give WHERE Name IN (@p0, @p1).
            return "SELECT * FROM Customers WHERE Name IN (" + string.Join(", ", loadArgs.Select((value, index) => "@p" + index)) + ")";
        }
    }

    public class RenameCustomer : EfSqlPassThrough
    {
        protected override string LoadSql(params object[] loadArgs)
        {
            // The order of values matters: the first is the current name and the second the new
            // one.
            return "UPDATE Customers SET Name = @p1 WHERE Name = @p0";
        }
    }

    public class CustomerQueries : EfSqlPassThroughContentFile
    {
    }

    public class KeyedCustomerQueries : EfSqlPassThroughContentFile
    {
        private readonly string customKey;

        public KeyedCustomerQueries(string customKey)
        {
            this.customKey = customKey;
        }

        public override string Sql(params object[] sqlArgs)
        {
            // Ignores sqlArgs and reads the entry named by customKey from CustomerQueries-sql.xml.
            // An unknown key gives null.
            return LoadSqlContentFile(null, "CustomerQueries-sql.xml", customKey);
        }
    }

    /// <summary>
    /// Records the timeout of each command that the given context runs.
    /// </summary>
    public class TimeoutRecorder : DbCommandInterceptor
    {
        /// <summary>
        /// Timeouts in the order the commands ran.
        /// </summary>
        public readonly List<int> Timeouts = new List<int>();

        private readonly ShopContext context;

        public TimeoutRecorder(ShopContext context)
        {
            this.context = context;
        }

        public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            Record(command, interceptionContext);
        }

        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            Record(command, interceptionContext);
        }

        private void Record(DbCommand command, DbInterceptionContext interceptionContext)
        {
            // Interceptors registered with DbInterception see every context, so only commands
            // issued by this context are kept.
            if (interceptionContext.DbContexts.Contains(context))
            {
                Timeouts.Add(command.CommandTimeout);
            }
        }
    }
}
