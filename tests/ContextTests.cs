/*
 * Checks EfContextBase's own operations, each test on a fresh in-memory database. It covers
 * tracking states, reloads, how a save resolves a concurrency conflict and wraps failures,
 * reverting pending changes, raw SQL with @p parameters, per-call timeouts and index names. Each
 * test seeds rows through ShopContext's constructor, so ids start at 1 in the order the names are
 * given and balances equal those ids.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.Entity.Validation;
using System.Linq;
using VallaLio.Seed.NLayer.ExceptionHandling;
using Xunit;

namespace VallaLio.Seed.NLayer.Data.EntityFramework.Tests
{
    public class ContextTests
    {
        [Fact]
        public void TracksAndUntracksEntities()
        {
            using (var context = new ShopContext("Ann"))
            {
                var ann = context.CreateSet<Customer>().Single();
                // Marking the tracked row Modified and then attaching it again keeps it Modified.
                context.SetModified(ann);
                context.Attach(ann);
                Assert.Equal(EntityState.Modified, context.Entry(ann).State);
                context.Detach(ann);
                Assert.Equal(EntityState.Detached, context.Entry(ann).State);
                context.Attach(ann);
                Assert.Equal(EntityState.Unchanged, context.Entry(ann).State);
                // Copying another object's values onto ann, with a changed name, marks it
                // Modified.
                context.SetCurrentValues(ann, new Customer { Id = ann.Id, Name = "Eve" });
                Assert.Equal(EntityState.Modified, context.Entry(ann).State);

                context.RemoveRange(new[] { ann });
                context.AddRange(new[] { new Customer { Name = "Bob" }, new Customer { Name = "Cid" } });
                // One save deletes Ann and inserts Bob and Cid, leaving exactly those two names.
                context.ApplyChanges();
                Assert.Equal(new[] { "Bob", "Cid" }, context.ExecuteQuery<string>("SELECT Name FROM Customers ORDER BY Name"));
            }
        }

        [Fact]
        public void ReloadsEntities()
        {
            using (var context = new ShopContext("Ann", "Bob"))
            {
                Assert.Null(context.Reload<Customer>(null));
                var ann = context.CreateSet<Customer>().Find(1);
                ann.Name = "Eve";
                // Reload discards the unsaved edit and returns the database value.
                Assert.Equal("Ann", context.Reload(ann).Name);

                context.ExecuteCommand("UPDATE Customers SET Name = 'Amy' WHERE Id = 1");
                var loaded = ann;
                Assert.Equal("Amy", context.FullReload(ref ann).Name);
                // FullReload puts a new object into the variable, so the earlier reference is a
                // different instance.
                Assert.NotSame(loaded, ann);

                var bob = context.CreateSet<Customer>().Find(2);
                context.ExecuteCommand("DELETE FROM Customers WHERE Id = 2");
                // When the row was deleted behind the context, both the result and the variable
                // become null.
                Assert.Null(context.FullReload(ref bob));
                Assert.Null(bob);
            }
        }

        [Fact]
        public void SaveLetsThisContextWinAConcurrencyConflict()
        {
            using (var context = new ShopContext("Ann"))
            {
                var ann = context.CreateSet<Customer>().Single();
                // Changing the row behind the context makes the save's WHERE on the
                // concurrency-checked Name match nothing.
                context.ExecuteCommand("UPDATE Customers SET Name = 'Bob', Balance = 5");
                ann.Balance = 2;
                context.ApplyChanges();

                // This context's values win: the row goes from Bob and 5 to Ann and 2, so even the
                // unchanged Name is written back.
                var row = context.ExecuteQuery<Customer>("SELECT * FROM Customers").Single();
                Assert.Equal("Ann", row.Name);
                Assert.Equal(2, row.Balance);

                context.ExecuteCommand("DELETE FROM Customers");
                ann.Balance = 3;
                // With the row gone, the save fails and comes out wrapped in
                // BusinessRulesException, and the rollback flag leaves ann Detached.
                var error = Assert.Throws<BusinessRulesException>(() => context.ApplyChanges(true));
                Assert.IsType<DbUpdateConcurrencyException>(error.InnerException);
                Assert.Equal(EntityState.Detached, context.Entry(ann).State);
            }
        }

        [Fact]
        public void FailedSaveComesOutAsBusinessRulesException()
        {
            using (var context = new ShopContext())
            {
                var invalid = context.Customers.Add(new Customer());
                // Name is null, so validation against Required fails before any SQL runs. With
                // rollbackIfFail set, the added entity is detached.
                var error = Assert.Throws<BusinessRulesException>(() => context.ApplyChanges(true));
                Assert.IsType<DbEntityValidationException>(error.InnerException);
                Assert.Equal(EntityState.Detached, context.Entry(invalid).State);

                // With validation off, the same null Name reaches the NOT NULL column and fails
                // there instead. Without the rollback flag the entity stays Added.
                context.Configuration.ValidateOnSaveEnabled = false;
                var failing = context.Customers.Add(new Customer());
                error = Assert.Throws<BusinessRulesException>(() => context.ApplyChanges());
                Assert.IsType<DbUpdateException>(error.InnerException);
                Assert.Equal(EntityState.Added, context.Entry(failing).State);
            }
        }

        [Fact]
        public void RevertChangesUndoesEachState()
        {
            using (var context = new ShopContext("Ann", "Bob"))
            {
                var set = context.CreateSet<Customer>();
                var ann = set.Find(1);
                var bob = set.Find(2);
                ann.Name = "Eve";
                set.Remove(bob);
                var cid = set.Add(new Customer { Name = "Cid" });
                // Reverting undoes each state: the added entity is detached, the edited one gets
                // its original Name back and the deleted one is Unchanged again.
                context.RevertChanges();

                Assert.Equal(EntityState.Detached, context.Entry(cid).State);
                Assert.Equal(EntityState.Unchanged, context.Entry(ann).State);
                Assert.Equal("Ann", ann.Name);
                Assert.Equal(EntityState.Unchanged, context.Entry(bob).State);
            }
        }

        [Fact]
        public void ExecutesRawSqlWithParameters()
        {
            using (var context = new ShopContext("Ann", "Bob", "Cid"))
            {
                // Values bind to @p0 and @p1 in order, so this renames row 1 to Abe and reports
                // one affected row.
                Assert.Equal(1, context.ExecuteCommand("UPDATE Customers SET Name = @p0 WHERE Id = @p1", "Abe", 1));
                // RenameCustomer takes the old name as @p0 and the new one as @p1, so Abe becomes
                // Ada, then Ada becomes Amy.
                Assert.Equal(1, context.ExecuteCommand(new RenameCustomer(), "Abe", "Ada"));
                Assert.Equal(1, context.ExecuteCommand<RenameCustomer>("Ada", "Amy"));
                Assert.Equal(new[] { 2, 3 }, context.ExecuteQuery<int>("SELECT Id FROM Customers WHERE Id > @p0", 1));
                Assert.Equal(1, context.ExecuteQuery<Customer>(new CustomersNamed(), "Amy").Single().Id);
                // Two values make CustomersNamed produce two placeholders, which match Bob and
                // Cid.
                Assert.Equal(2, context.ExecuteQuery<Customer, CustomersNamed>("Bob", "Cid").Count());
            }
        }

        [Fact]
        public void RawSqlRunsWithTheGivenTimeoutAndRestoresThePrevious()
        {
            using (var context = new ShopContext("Ann"))
            {
                // The recorder is added after the constructor's seeding commands, so only the
                // calls below are recorded. The finally block unregisters it even when an
                // assertion fails.
                var recorder = new TimeoutRecorder(context);
                DbInterception.Add(recorder);
                try
                {
                    context.Database.CommandTimeout = 30;
                    Assert.Single(context.ExecuteQueryWithTimeout<Customer>("SELECT * FROM Customers", 7));
                    Assert.Single(context.ExecuteQueryWithTimeout<Customer>(new CustomersNamed(), 8, "Ann"));
                    Assert.Single(context.ExecuteQueryWithTimeout<Customer, CustomersNamed>(9, "Ann"));
                    Assert.Equal(1, context.ExecuteCommandWithTimeout("UPDATE Customers SET Balance = 2", 10));
                    Assert.Equal(1, context.ExecuteCommandWithTimeout(new RenameCustomer(), 11, "Ann", "Bob"));
                    Assert.Equal(1, context.ExecuteCommandWithTimeout<RenameCustomer>(12, "Bob", "Cid"));
                    // Each call used its own timeout, yet the context's setting is 30 again.
                    Assert.Equal(30, context.Database.CommandTimeout);
                    context.ExecuteCommand("DELETE FROM Customers");
                }
                finally
                {
                    DbInterception.Remove(recorder);
                }
                // One entry per call, 7 to 12, then 30 for the plain DELETE.
                Assert.Equal(new[] { 7, 8, 9, 10, 11, 12, 30 }, recorder.Timeouts);
            }
        }

        [Fact]
        public void IndexNameIsBuiltFromTypeAndMember()
        {
            using (var context = new ShopContext())
            {
                // The name is __IX_, the entity type's name, an underscore and the member name.
                // The static form needs no context.
                Assert.Equal("__IX_Customer_Name", context.GetIndexName<Customer>(c => c.Name));
            }
            Assert.Equal("__IX_Customer_Balance", EfContextBase.GenerateIndexName<Customer>(c => c.Balance));
        }
    }
}
