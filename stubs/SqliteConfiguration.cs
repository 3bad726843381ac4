// Stand-in: the database of the tests and the example. It registers SQLite as Entity Framework 6's
// provider, running it in the process through Microsoft.Data.Sqlite. It creates no database and
// runs no migration: a context used with it sets its initializer to null and makes its tables with SQL.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Microsoft.Data.Sqlite;

namespace SqliteStandIn
{
    public class SqliteConfiguration : DbConfiguration
    {
        public const string InvariantName = "Microsoft.Data.Sqlite";

        public SqliteConfiguration()
        {
            SetProviderFactory(InvariantName, SqliteFactory.Instance);
            SetProviderServices(InvariantName, new SqliteProviderServices());
            SetDefaultConnectionFactory(new SqliteConnectionFactory());
        }
    }

    /// <summary>
    /// A connection to a file named after the context, or to a name that is already a connection string.
    /// </summary>
    public class SqliteConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            if (nameOrConnectionString.Contains("="))
            {
                return new SqliteConnection(nameOrConnectionString);
            }
            return new SqliteConnection("Data Source=" + nameOrConnectionString + ".db");
        }
    }
}
