/*
 * Registers, for TContext, an Entity Framework initializer that drops and recreates the database
 * when the model changes. Configure throws an AppException unless a debugger is attached, so this
 * setup runs only under a debugger.
 */
using System.Data.Entity;
using System.Diagnostics;
using VallaLio.Seed.ExceptionHandling;

namespace VallaLio.Seed.NLayer.Data.EntityFramework
{
    public abstract class EfDevelopmentDropCreateDatabaseIfModelChanges<TContext>
        : DropCreateDatabaseIfModelChanges<TContext>, IDataInitializer
        where TContext : DbContext
    {
        public void Configure()
        {
            if (Debugger.IsAttached == false)
                throw new AppException("Una instancia de [EfDevelopmentDropCreateDatabaseIfModelChanges], solo puede ejecutarse en entorno de desarrollo.");

            Database.SetInitializer(this);
        }
    }
}
