/*
 * Checks EfDataView through views taken from ShopContext. It covers construction, adding, removing
 * and tracking, lookups with specifications and expressions, multi-key ordering with paging, and
 * aggregates. Expected results rest on the seeding, where names get ids and balances 1, 2, 3 in
 * the order given.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using VallaLio.Seed.NLayer.Data.EntityFramework.Resources;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using Xunit;

namespace VallaLio.Seed.NLayer.Data.EntityFramework.Tests
{
    public class ViewTests
    {
        /// <summary>
        /// An IDataContext that is not an EfContextBase, used to test the constructor's check.
        /// </summary>
        private class OtherContext : IDataContext
        {
            public IDataView<TEntity, TKey> GetView<TEntity, TKey>() where TEntity : Entity<TKey>
            {
                return null;
            }

            public void ApplyChanges(bool rollbackIfFail = false)
            {
            }

            public void RevertChanges()
            {
            }
        }

        [Fact]
        public void ViewNeedsAnEfContextBase()
        {
            Assert.Throws<ArgumentNullException>(() => new EfDataView<Customer, int>(null));
            // Only the start of the message is compared.
            var error = Assert.Throws<ArgumentException>(() => new EfDataView<Customer, int>(new OtherContext()));
            Assert.StartsWith(Messages.ContextNotIsEfContextBase, error.Message);
        }

        [Fact]
        public void AddsGetsChangesAndRemoves()
        {
            using (var context = new ShopContext("Ann", "Bob", "Cid", "Dan"))
            {
                var view = context.GetView<Customer, int>();
                // Null items and id 0 are accepted without error and change nothing.
                view.Add(null);
                view.Remove(null);
                view.Modify(null);
                Assert.Null(view.Get(0));
                view.Remove(0);

                view.Add(new Customer { Name = "Eve" });
                view.Remove(2);
                // A detached object with an existing id updates that row.
                view.Modify(new Customer { Id = 3, Name = "Cy" });
                var ann = view.Get(1);
                // Merge copies Abe onto the tracked Ann.
                view.Merge(ann, new Customer { Id = 1, Name = "Abe" });
                var dan = view.Get(4);
                view.NoTrackEntity(dan);
                Assert.Equal(EntityState.Detached, context.Entry(dan).State);
                view.TrackEntity(dan);
                Assert.Equal(EntityState.Unchanged, context.Entry(dan).State);
                view.NoTrackEntity(dan);
                // Dan is detached here, yet Remove still deletes row 4.
                view.Remove(dan);
                context.ApplyChanges();

                // Bob was removed by id and Dan as a detached object, which leaves Abe, Cy and the
                // new Eve.
                Assert.Equal(new[] { "Abe", "Cy", "Eve" }, context.ExecuteQuery<string>("SELECT Name FROM Customers ORDER BY Id"));
            }
        }

        [Fact]
        public void FindsAndTests()
        {
            using (var context = new ShopContext("Ann", "Bob", "Cid"))
            {
                var view = context.GetView<Customer, int>();
                var atLeastTwo = new BalanceAtLeast(2);
                // Bob and Cid satisfy the specification, and the first one the database returns is
                // Bob.
                Assert.Equal("Bob", view.GetFirst(atLeastTwo).Name);
                Assert.Equal("Cid", view.GetFirst(c => c.Balance == 3).Name);
                Assert.Equal(3, view.GetAll().Count());
                // A null specification filters nothing.
                Assert.Equal(3, view.Query((ISpecification<Customer>)null).Count());
                Assert.Equal("Ann", view.Query(c => c.Balance < 2).Single().Name);
                Assert.True(view.Exists(atLeastTwo));
                Assert.False(view.Exists(c => c.Name == "Zed"));
                Assert.Equal(2, view.Count(atLeastTwo));
                Assert.Equal(3, view.Count((Expression<Func<Customer, bool>>)null));
            }
        }

        [Fact]
        public void OrdersByEachKeyInTurnAndPages()
        {
            using (var context = new ShopContext("Al", "Bob", "Cy", "Dan", "Eve"))
            {
                var view = context.GetView<Customer, int>();
                var orderBy = new IOrderByExpression<Customer>[]
                {
                    new OrderByExpression<Customer, int>(c => c.Name.Length),
                    new OrderByExpression<Customer, string>(c => c.Name, true)
                };
                // Length ascending, ties broken by name descending: length 2 gives Cy, Al and
                // length 3 gives Eve, Dan, Bob.
                Assert.Equal(new[] { "Cy", "Al", "Eve", "Dan", "Bob" }, view.Query(orderBy).Select(c => c.Name));
                // Page 2 of size 2 skips Cy and Al.
                Assert.Equal(new[] { "Eve", "Dan" }, view.Query(2, 2, orderBy).Select(c => c.Name));
                // The filter keeps Eve, Dan and Bob, so page 2 is just Bob.
                Assert.Equal(new[] { "Bob" }, view.Query(2, 2, orderBy, c => c.Name.Length == 3).Select(c => c.Name));
                // An empty key array is allowed when not paging.
                Assert.Equal(5, view.Query(new IOrderByExpression<Customer>[0]).Count());

                // Paging without keys throws, for a null array and an empty one alike.
                var error = Assert.Throws<Exception>(() => view.Query(1, 2, null));
                Assert.Equal(Messages.OrderByCantBeNull, error.Message);
                error = Assert.Throws<Exception>(() => view.Query(1, 2, new IOrderByExpression<Customer>[0], (ISpecification<Customer>)null));
                Assert.Equal(Messages.OrderByCantBeNull, error.Message);
            }
        }

        [Fact]
        public void AggregatesAreComputedByTheDatabase()
        {
            using (var context = new ShopContext("Ann", "Bob", "Cid"))
            {
                var view = context.GetView<Customer, int>();
                // 1 + 2 + 3 = 6. The minimum is 1 and the average is 2.
                Assert.Equal(6, view.Sum(c => c.Balance));
                Assert.Equal(1, view.Min(c => c.Balance));
                // Max works on strings too: Cid sorts last.
                Assert.Equal("Cid", view.Max(c => c.Name));
                Assert.Equal(2.0, view.Average(c => c.Balance));
                context.ExecuteCommand("DELETE FROM Customers");
                // On an empty table the sum is 0, not an error.
                Assert.Equal(0, view.Sum(c => c.Balance));
            }
        }
    }
}
