/*
 * Gives an Entity Framework 6 DbContext generic helpers for entity tracking state, raw SQL
 * commands and queries, saving and reverting changes, and index naming. Each SQL helper comes in
 * three forms: plain text, an ISqlPassThrough instance, or an ISqlPassThrough type built with
 * new(). The last two forms get their text from Sql(parameters) and pass the same parameters to
 * the database. The WithTimeout forms change the shared Database.CommandTimeout for one call only.
 * GetView hands this context to an EfDataView, which sends its state changes and queries back
 * through these methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Globalization;
using System.Linq;
using VallaLio.Seed.Helper;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.ExceptionHandling;

namespace VallaLio.Seed.NLayer.Data.EntityFramework
{
    public abstract class EfContextBase : DbContext, IDataContext, ISql
    {
        /// <summary>
        /// Leading part of every name GenerateIndexName builds.
        /// </summary>
        private const string PrefixIndex = "__IX_";
        /// <summary>
        /// Copies the property values of current onto the entry of original, matched by property
        /// name; navigation properties are not copied. On a tracked original, values that differ
        /// become pending changes.
        /// </summary>
        public void SetCurrentValues<TEntity>(TEntity original, TEntity current) where TEntity : EntityBase
        {
            Entry(original).CurrentValues.SetValues(current);
        }

        /// <summary>
        /// Only a detached entity is attached, and it starts Unchanged; an entity the context
        /// already tracks keeps its Added, Modified or Deleted state.
        /// </summary>
        public void Attach<TEntity>(TEntity item) where TEntity : EntityBase
        {
            if (Entry(item).State == EntityState.Detached)
            {
                Set<TEntity>().Attach(item);
            }
        }

        public void Detach<TEntity>(TEntity item) where TEntity : EntityBase
        {
            Entry(item).State = EntityState.Detached;
        }

        public DbSet<TEntity> CreateSet<TEntity>() where TEntity : EntityBase
        {
            return Set<TEntity>();
        }
        /// <summary>
        /// Marks every property of item as changed, so the next save writes the whole row; a
        /// detached item gets attached by this.
        /// </summary>
        public void SetModified<TEntity>(TEntity item) where TEntity : EntityBase
        {
            Entry(item).State = EntityState.Modified;
        }
        /// <summary>
        /// Overwrites the entity's values with its current row from the database and returns the
        /// same instance; null gives null.
        /// </summary>
        public TEntity Reload<TEntity>(TEntity entity) where TEntity : EntityBase
        {
            if (entity == null)
                return null;
            Entry(entity).Reload();
            return entity;
        }
        /// <summary>
        /// Gives the caller a new instance. Detaching first keeps Find from returning the tracked
        /// object, so Find reads the row by Key from the database. The ref variable then holds that
        /// instance, or null if the row is gone, and the old instance stays detached.
        /// </summary>
        public TEntity FullReload<TEntity>(ref TEntity value) where TEntity : EntityBase
        {
            if (value == null)
                return value;
            
            Detach(value);
            value = Set<TEntity>().Find(value.Key);

            return value;
        }

        /// <summary>
        /// Database.CommandTimeout is shared by every command of this context. So the given value
        /// is set for this one command, and finally puts the previous value back, null included,
        /// even if the command throws.
        /// </summary>
        public int ExecuteCommandWithTimeout(string sqlCommand, int commandTimeout, params object[] parameters)
        {
            var previousTimeout = Database.CommandTimeout;
            try
            {
                Database.CommandTimeout = commandTimeout;                
                return Database.ExecuteSqlCommand(sqlCommand, parameters);
            }
            finally
            {
                Database.CommandTimeout = previousTimeout;
            }            
        }

        /// <summary>
        /// The same parameters serve twice: to build the SQL text and as its command parameters.
        /// </summary>
        public int ExecuteCommandWithTimeout(ISqlPassThrough sqlPassThrough, int commandTimeout, params object[] parameters)
        {
            return ExecuteCommandWithTimeout(sqlPassThrough.Sql(parameters), commandTimeout, parameters);
        }

        public int ExecuteCommandWithTimeout<TSqlPassThrough>(int commandTimeout, params object[] parameters)
            where TSqlPassThrough : ISqlPassThrough, new()
        {
            return ExecuteCommandWithTimeout(new TSqlPassThrough().Sql(parameters), commandTimeout, parameters);
        }        

        /// <summary>
        /// SqlQuery is lazy, so the query is run inside try, while the given timeout is in force,
        /// before finally restores the previous timeout.
        /// </summary>
        public IEnumerable<TEntity> ExecuteQueryWithTimeout<TEntity>(string sqlQuery, int commandTimeout, params object[] parameters)
        {
            var previousTimeout = Database.CommandTimeout;
            try
            {
                Database.CommandTimeout = commandTimeout;
                return Database.SqlQuery<TEntity>(sqlQuery, parameters).ToList();
            }
            finally
            {
                Database.CommandTimeout = previousTimeout;
            }
        }

        public IEnumerable<TEntity> ExecuteQueryWithTimeout<TEntity>(ISqlPassThrough sqlPassThrough, int commandTimeout, params object[] parameters)
        {
            return ExecuteQueryWithTimeout<TEntity>(sqlPassThrough.Sql(parameters), commandTimeout, parameters);
        }

        public IEnumerable<TEntity> ExecuteQueryWithTimeout<TEntity, TSqlPassThrough>(int commandTimeout, params object[] parameters)
            where TSqlPassThrough : ISqlPassThrough, new()
        {
            return ExecuteQueryWithTimeout<TEntity>(new TSqlPassThrough().Sql(parameters), commandTimeout, parameters);
        }

        /// <summary>
        /// Saves pending changes and tries again as long as a save ends in a concurrency conflict.
        /// Any DataException is wrapped in a BusinessRulesException; in Entity Framework 6 this
        /// includes update and concurrency exceptions. With rollbackIfFail, RevertChanges undoes
        /// pending changes before the wrapper is thrown.
        /// </summary>
        public void ApplyChanges(bool rollbackIfFail = false)
        {
            try
            {
                bool conflict;
                do
                {
                    try
                    {
                        SaveChanges();
                        conflict = false;
                    }
                    catch (DbUpdateConcurrencyException ex)
                    {
                        conflict = true;
                        // Copying the current database values into the original values makes the
                        // next SaveChanges overwrite the row, so this context's values win the
                        // conflict. A row that is gone has no database values, and its conflict
                        // ends the save as a failure.
                        ex.Entries.ToList().ForEach(entry => entry.OriginalValues.SetValues(entry.GetDatabaseValues() ?? throw ex));
                    }
                } while (conflict);                
            }
            catch (DataException ex)
            {
                var error = new BusinessRulesException(ex);
                // If RevertChanges itself throws, that exception leaves here instead of error.
                if (rollbackIfFail)
                    RevertChanges();
                throw error;
            }
        }

        /// <summary>
        /// Undoes pending changes without saving. Added entities leave the context, and modified or
        /// deleted ones are reloaded from the database, which puts them back to Unchanged with the
        /// stored values.
        /// </summary>
        public void RevertChanges()
        {
            // ToList takes a snapshot first, because changing entry states while the change
            // tracker is being enumerated would change the sequence being read.
            ChangeTracker.Entries()
                .Where(entry => entry.State == EntityState.Added)
                .ToList()
                .ForEach(entry => entry.State = EntityState.Detached);
            
            // Reload queries the database once for each entry in this snapshot.
            ChangeTracker.Entries()
                .Where(entry => entry.State == EntityState.Modified || entry.State == EntityState.Deleted)
                .ToList()
                .ForEach(entry => entry.Reload());
        }

        /// <summary>
        /// Each call builds a new view over this context.
        /// </summary>
        public IDataView<TEntity, TKey> GetView<TEntity, TKey>() where TEntity : Entity<TKey>
        {
            return new EfDataView<TEntity, TKey>(this);
        }

        /// <summary>
        /// Instance access to the static GenerateIndexName.
        /// </summary>
        public string GetIndexName<TModel>(System.Linq.Expressions.Expression<Func<TModel, object>> expression)
        {
            return GenerateIndexName(expression);
        }

        /// <summary>
        /// Joins the prefix, the model type name and the name the Name extension returns for the
        /// expression. Example: TModel Customer and a selector whose name is Email give
        /// __IX_Customer_Email.
        /// </summary>
        public static string GenerateIndexName<TModel>(System.Linq.Expressions.Expression<Func<TModel, object>> expression)
        {
            var className = typeof (TModel).Name;
            var propertyName = expression.Name<TModel>();            
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}_{2}", PrefixIndex, className, propertyName);
        }

        /// <summary>
        /// Entities are only marked Added here, or Deleted in RemoveRange; the database changes on
        /// the next ApplyChanges or SaveChanges.
        /// </summary>
        public IEnumerable<TEntity> AddRange<TEntity>(IEnumerable<TEntity> list) where TEntity : EntityBase
        {
            return Set<TEntity>().AddRange(list);
        }
        public IEnumerable<TEntity> RemoveRange<TEntity>(IEnumerable<TEntity> list) where TEntity : EntityBase
        {
            return Set<TEntity>().RemoveRange(list);
        }
        /// <summary>
        /// Unlike ExecuteQueryWithTimeout, the result is not materialized. The query runs when it
        /// is enumerated and again on each enumeration, under whatever CommandTimeout is in force
        /// at that time.
        /// </summary>
        public IEnumerable<TEntity> ExecuteQuery<TEntity>(string sqlQuery, params object[] parameters)
        {
            return Database.SqlQuery<TEntity>(sqlQuery, parameters);
        }
        public IEnumerable<TEntity> ExecuteQuery<TEntity>(ISqlPassThrough sqlPassThrough, params object[] parameters)
        {
            return Database.SqlQuery<TEntity>(sqlPassThrough.Sql(parameters), parameters);
        }
        public IEnumerable<TEntity> ExecuteQuery<TEntity, TSqlPassThrough>(params object[] parameters) where TSqlPassThrough : ISqlPassThrough, new()
        {
            return Database.SqlQuery<TEntity>(new TSqlPassThrough().Sql(parameters), parameters);
        }
        /// <summary>
        /// Runs at once and returns the count of affected rows that the database reports.
        /// </summary>
        public int ExecuteCommand(string sqlCommand, params object[] parameters)
        {
            return Database.ExecuteSqlCommand(sqlCommand, parameters);
        }
        public int ExecuteCommand(ISqlPassThrough sqlPassThrough, params object[] parameters)
        {
            return Database.ExecuteSqlCommand(sqlPassThrough.Sql(parameters), parameters);
        }
        public int ExecuteCommand<TSqlPassThrough>(params object[] parameters) where TSqlPassThrough : ISqlPassThrough, new()
        {
            return Database.ExecuteSqlCommand(new TSqlPassThrough().Sql(parameters), parameters);
        }
    }
}
