/*
 * The test entity and context. Every ShopContext opens its own in-memory SQLite database, creates
 * the Customers table with SQL and inserts the given names.
 */
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using SqliteStandIn;
using VallaLio.Seed.NLayer.Data.EntityFramework;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Seed.NLayer.Data.EntityFramework.Tests
{
    public class Customer : Entity<int>
    {
        /// <summary>
        /// ConcurrencyCheck puts the original Name into the WHERE clause of updates and deletes.
        /// </summary>
        [Required, ConcurrencyCheck]
        public string Name { get; set; }

        public int Balance { get; set; }
    }

    /// <summary>
    /// A context on a fresh in-memory database of its own, kept open for the context's life.
    /// </summary>
    [DbConfigurationType(typeof(SqliteConfiguration))]
    public class ShopContext : EfContextBase
    {
        /// <summary>
        /// Runs once, before any instance, so Entity Framework never tries to create or check the
        /// database.
        /// </summary>
        static ShopContext()
        {
            Database.SetInitializer<ShopContext>(null);
        }

        public ShopContext(params string[] names)
        {
            Database.Connection.ConnectionString = "Data Source=:memory:";
            // An in-memory database lives only while its connection is open, so the connection is
            // opened here and left open.
            Database.Connection.Open();
            ExecuteCommand("CREATE TABLE Customers (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL, Balance INTEGER NOT NULL)");
            for (var i = 0; i < names.Length; i++)
            {
                // Balance is position plus one: Ann 1, Bob 2, Cid 3.
                ExecuteCommand("INSERT INTO Customers (Name, Balance) VALUES (@p0, @p1)", names[i], i + 1);
            }
        }

        public DbSet<Customer> Customers { get; set; }
    }
}
