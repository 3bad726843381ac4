/*
 * Checks pass-throughs used directly: running a subclass's SQL against a context, and reading SQL
 * from a content file beside the library.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace VallaLio.Seed.NLayer.Data.EntityFramework.Tests
{
    public class SqlPassThroughTests
    {
        [Fact]
        public void RunsTheSqlOfTheSubclassWithItsValues()
        {
            using (var context = new ShopContext("Ann", "Bob", "Cid"))
            {
                var named = new CustomersNamed();
                // Execute runs the subclass's SQL on the given context, with the values as
                // parameters.
                Assert.Equal(new[] { 2, 3 }, named.Execute<Customer>(context, "Bob", "Cid").Select(c => c.Id));
                Assert.Equal(1, named.ExecuteWithTimeout<Customer>(context, 5, "Ann").Single().Id);
            }
        }

        [Fact]
        public void ReadsTheSqlFromTheContentFile()
        {
            var sql = new CustomerQueries().Sql();
            var file = Path.Combine(Path.GetDirectoryName(typeof(EfSqlPassThrough).Assembly.Location), "CustomerQueries-sql.xml");
            // The file's SQL comes after a comment line naming the file's full path.
            Assert.Equal("-- ContentResource: " + file + "\nSELECT * FROM Customers", sql);
            // An unknown key gives null.
            Assert.Null(new KeyedCustomerQueries("none").Sql());
            using (var context = new ShopContext("Ann", "Bob"))
            {
                Assert.Equal(2, context.ExecuteQuery<Customer, CustomerQueries>().Count());
                // The byName entry with Bob finds id 2.
                Assert.Equal(2, context.ExecuteQuery<Customer>(new KeyedCustomerQueries("byName"), "Bob").Single().Id);
            }
        }
    }
}
