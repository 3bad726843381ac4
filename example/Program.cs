/*
 * Runs a small end-to-end pass over the data layer. It recreates the Customers table with raw SQL,
 * adds one customer per name through a view and saves them all at once. It then prints a filtered,
 * ordered page, the row count, a sum, an index name and the rows read through SQL kept in a
 * content file. Command-line arguments, when given, replace the five default names.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using SqliteStandIn;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;

namespace VallaLio.Seed.NLayer.Data.EntityFramework.Example
{
    public class Customer : Entity<int>
    {
        [Required]
        public string Name { get; set; }

        public int Visits { get; set; }
    }

    /// <summary>
    /// Its database is the file ShopContext's full name + ".db", on the SQLite stand-in.
    /// </summary>
    [DbConfigurationType(typeof(SqliteConfiguration))]
    public class ShopContext : EfContextBase
    {
        public DbSet<Customer> Customers { get; set; }
    }

    public class NameLongerThan : ISpecification<Customer>
    {
        private readonly int length;

        public NameLongerThan(int length)
        {
            this.length = length;
        }

        public Expression<Func<Customer, bool>> SatisfiedBy()
        {
            return c => c.Name.Length > length;
        }
    }

    /// <summary>
    /// Its SQL is read from AllCustomers-sql.xml, beside the library.
    /// </summary>
    public class AllCustomers : EfSqlPassThroughContentFile
    {
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var names = args.Length > 0 ? args : new[] { "Carla", "Ana", "Bruno", "Diego", "Eva" };
            // With no initializer, Entity Framework neither creates nor checks the database, so
            // the table has to come from the SQL below.
            Database.SetInitializer<ShopContext>(null);
            using (var context = new ShopContext())
            {
                // Dropping first makes every run start from an empty table.
                context.ExecuteCommand("DROP TABLE IF EXISTS Customers");
                context.ExecuteCommand("CREATE TABLE Customers (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL, Visits INTEGER NOT NULL)");
                var view = context.GetView<Customer, int>();
                foreach (var name in names)
                {
                    // Visits is the name's length, so the defaults give 5, 3, 5, 5 and 3. Nothing
                    // is written before ApplyChanges.
                    view.Add(new Customer { Name = name, Visits = name.Length });
                }
                context.ApplyChanges();

                var byName = new IOrderByExpression<Customer>[] { new OrderByExpression<Customer, string>(c => c.Name) };
                // Page index 1 with size 3 is the first three rows. The defaults longer than 3
                // letters are Carla, Bruno and Diego, which print as Bruno, Carla, Diego.
                var page = view.Query(1, 3, byName, new NameLongerThan(3)).Select(c => c.Name).ToList();
                Console.WriteLine("Customers: " + view.Count());
                Console.WriteLine("First page by name, names longer than 3: " + string.Join(", ", page));
                // With the default names this is 21.
                Console.WriteLine("Total visits: " + view.Sum(c => c.Visits));
                Console.WriteLine("Index name: " + context.GetIndexName<Customer>(c => c.Name));
                Console.WriteLine("From AllCustomers-sql.xml: " + string.Join(", ", context.ExecuteQuery<Customer, AllCustomers>().Select(c => c.Name)));
            }
        }
    }
}
