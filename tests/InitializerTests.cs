/*
 * Checks two initializer bases. The development one refuses to configure when no debugger is
 * attached. The migrating one configures only when the app settings hold an entry named after its
 * context, so the second test edits the test host's config file and then restores it.
 */
using System;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using SqliteStandIn;
using VallaLio.Seed.ExceptionHandling;
using Xunit;

namespace VallaLio.Seed.NLayer.Data.EntityFramework.Tests
{
    public class InitializerTests
    {
        public class DevelopmentInitializer : EfDevelopmentDropCreateDatabaseIfModelChanges<ShopContext>
        {
        }

        [DbConfigurationType(typeof(SqliteConfiguration))]
        public class MigratingContext : EfContextBase
        {
        }

        public class MigratingConfiguration : DbMigrationsConfiguration<MigratingContext>
        {
        }

        public class MigrateInitializer : EfMigrateDatabaseToLatestVersion<MigratingContext, MigratingConfiguration>
        {
        }

        [Fact]
        public void DevelopmentInitializerRefusesWithoutADebugger()
        {
            Assert.Throws<AppException>(() => new DevelopmentInitializer().Configure());
        }

        [Fact]
        public void MigrateInitializerNeedsTheAppSetting()
        {
            var initializer = new MigrateInitializer();
            // Assert.Throws needs exactly Exception here, raised while the setting is absent.
            Assert.Throws<Exception>(() => initializer.Configure());

            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.Settings.Add(nameof(MigratingContext), "ALLOW");
            configuration.Save();
            // Refreshing makes ConfigurationManager reread the file just saved.
            ConfigurationManager.RefreshSection("appSettings");
            try
            {
                initializer.Configure();
                // After Configure, Entity Framework resolves this very instance as the context's
                // initializer.
                Assert.Same(initializer, DbConfiguration.DependencyResolver.GetService(typeof(IDatabaseInitializer<MigratingContext>), null));
            }
            finally
            {
                // Removing the entry restores the file for later runs.
                configuration.AppSettings.Settings.Remove(nameof(MigratingContext));
                configuration.Save();
                ConfigurationManager.RefreshSection("appSettings");
            }
        }
    }
}
