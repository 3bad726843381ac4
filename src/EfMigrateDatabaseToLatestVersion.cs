/*
 * Registers, for TContext, an initializer that migrates the database to the latest migration of
 * TDbMigrationsConfiguration, but only when configuration allows it. Configure reads the
 * appSettings entry named after the context type, such as OrderContext for a class of that name.
 * Only the value allow, in any letter case, registers the initializer; a missing or other value
 * throws.
 */
using System;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace VallaLio.Seed.NLayer.Data.EntityFramework
{
    public abstract class EfMigrateDatabaseToLatestVersion<TContext, TDbMigrationsConfiguration>
        : MigrateDatabaseToLatestVersion<TContext, TDbMigrationsConfiguration>, IDataInitializer
        where TContext : DbContext
        where TDbMigrationsConfiguration : DbMigrationsConfiguration<TContext>, new()
    {
        public void Configure()
        {
            var canMigrateDatabase = ConfigurationManager.AppSettings[typeof(TContext).Name];
            if (canMigrateDatabase != null && canMigrateDatabase.Equals("allow", StringComparison.CurrentCultureIgnoreCase))
                Database.SetInitializer(this);
            else
                throw new Exception("Migration database is not allowed.");
        }
    }
}
