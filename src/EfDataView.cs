/*
 * Offers repository-style access to one entity type over an EfContextBase: adding, removing,
 * tracking and marking entities, finding by id, filtering, counting, aggregating and paging. Every
 * query starts from GetSet, the context's DbSet for the type. Methods that return IQueryable
 * therefore only compose a query that runs when enumerated, while Count, Sum, Min, Max, Average,
 * Exists and GetFirst run at once. A null specification or selector means no filter throughout.
 * Changes made here reach the database only when the context saves them.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using VallaLio.Seed.NLayer.Data.EntityFramework.Resources;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;

namespace VallaLio.Seed.NLayer.Data.EntityFramework
{
    public class EfDataView<TEntity, T> : IDataView<TEntity, T>
        where TEntity : Entity<T>
    {
        /// <summary>
        /// The view's only state; every operation goes through it.
        /// </summary>
        private readonly EfContextBase context;

        
        /// <summary>
        /// Takes the IDataContext interface but accepts only an EfContextBase, because the view
        /// needs its DbSet and entry-state helpers.
        /// </summary>
        public EfDataView(IDataContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (!(context is EfContextBase))
            {
                throw new ArgumentException(Messages.ContextNotIsEfContextBase, "context");
            }

            this.context = context as EfContextBase;
        }

        public virtual void Add(TEntity item)
        {
            if (item != null)
            {
                GetSet().Add(item);
            }
        }

        /// <summary>
        /// Attaching first lets a detached entity be removed; it is then marked Deleted until the
        /// next save. An entity still in the Added state is dropped from the context instead.
        /// </summary>
        public virtual void Remove(TEntity item)
        {
            if (item != null)
            {
                context.Attach(item);
                GetSet().Remove(item);
            }
        }

        /// <summary>
        /// Get gives null for an id that fails IsValidId or matches no row, and Remove ignores
        /// null, so such ids remove nothing.
        /// </summary>
        public virtual void Remove(T itemId)
        {
            Remove(Get(itemId));
        }

        public TEntity Reload(TEntity entity)
        {
            return context.Reload(entity);
        }

        /// <summary>
        /// The caller's variable is replaced by a freshly loaded instance, or by null when the row
        /// no longer exists.
        /// </summary>
        public TEntity FullReload(ref TEntity value)
        {
            return context.FullReload(ref value);
        }

        /// <summary>
        /// An entity already tracked keeps its state; a detached one starts Unchanged.
        /// </summary>
        public virtual void TrackEntity(TEntity item)
        {
            if (item != null)
            {
                context.Attach(item);
            }   
        }

        public virtual void NoTrackEntity(TEntity item)
        {
            if (item != null)
            {
                context.Detach(item);
            }
        }

        /// <summary>
        /// Marks all properties as changed, so the next save updates the whole row.
        /// </summary>
        public virtual void Modify(TEntity item)
        {
            if (item != null)
            {
                context.SetModified(item);
            }
        }

        /// <summary>
        /// Ids that IsValidId rejects return null without a query. Otherwise Find checks the
        /// entities the context already tracks before it queries the database.
        /// </summary>
        public virtual TEntity Get(T id)
        {
            if (!Entity<T>.IsValidId(id))
                return null;
            return GetSet().Find(id);
        }

        public virtual TEntity GetFirst(Expression<Func<TEntity, bool>> selector)
        {
            return GetSet().FirstOrDefault(selector);
        }

        /// <summary>
        /// There is no ordering, so the database decides which matching row comes first.
        /// </summary>
        public virtual TEntity GetFirst(ISpecification<TEntity> specification)
        {
            return GetSet().FirstOrDefault(specification != null ? specification.SatisfiedBy() : x => true);
        }

        public virtual IQueryable<TEntity> GetAll()
        {
            return GetSet();
        }

        public int Count()
        {
            return GetSet().Count();
        }

        public int Count(ISpecification<TEntity> specification)
        {
            // A null specification counts every row.
            return GetSet().Count(specification != null ? specification.SatisfiedBy() : x => true);
        }

        /// <summary>
        /// On an empty set the SQL SUM returns NULL, so DefaultIfEmpty makes the sum of no rows 0.
        /// Min, Max and Average throw on an empty set.
        /// </summary>
        public int Sum(Expression<Func<TEntity, int>> selector)
        {
            return GetSet().Select(selector).DefaultIfEmpty().Sum();
        }

        public decimal Sum(Expression<Func<TEntity, decimal>> selector)
        {
            return GetSet().Select(selector).DefaultIfEmpty().Sum();
        }

        public double Sum(Expression<Func<TEntity, double>> selector)
        {
            return GetSet().Select(selector).DefaultIfEmpty().Sum();
        }

        public long Sum(Expression<Func<TEntity, long>> selector)
        {
            return GetSet().Select(selector).DefaultIfEmpty().Sum();
        }

        public float Sum(Expression<Func<TEntity, float>> selector)
        {
            return GetSet().Select(selector).DefaultIfEmpty().Sum();
        }

        public TResult Min<TResult>(Expression<Func<TEntity, TResult>> selector)
        {
            return GetSet().Min(selector);
        }

        public TResult Max<TResult>(Expression<Func<TEntity, TResult>> selector)
        {
            return GetSet().Max(selector);
        }

        public double Average(Expression<Func<TEntity, int>> selector)
        {
            return GetSet().Average(selector);
        }

        public decimal Average(Expression<Func<TEntity, decimal>> selector)
        {
            return GetSet().Average(selector);
        }

        public double Average(Expression<Func<TEntity, double>> selector)
        {
            return GetSet().Average(selector);
        }

        public double Average(Expression<Func<TEntity, long>> selector)
        {
            return GetSet().Average(selector);
        }

        public float Average(Expression<Func<TEntity, float>> selector)
        {
            return GetSet().Average(selector);
        }

        /// <summary>
        /// A null selector asks whether the set has any row at all.
        /// </summary>
        public bool Exists(Expression<Func<TEntity, bool>> selector)
        {
            return GetSet().Any(selector != null ? selector : x => true);
        }

        public bool Exists(ISpecification<TEntity> specification)
        {
            return GetSet().Any(specification != null ? specification.SatisfiedBy() : x => true);
        }

        public int Count(Expression<Func<TEntity, bool>> selector)
        {
            return GetSet().Count(selector != null ? selector : x => true);
        }

        public virtual IQueryable<TEntity> Query(ISpecification<TEntity> specification)
        {            
            return GetSet().Where(specification != null ? specification.SatisfiedBy() : x => true);
        }

        /// <summary>
        /// Pages start at 1 and need an ordering, because LINQ to Entities only accepts Skip on a
        /// sorted query. A null or empty orderBy throws before any query is built. The filter is
        /// applied first, then the ordering, then Skip and Take.
        /// </summary>
        public virtual IQueryable<TEntity> Query(int pageIndex, int pageSize, IOrderByExpression<TEntity>[] orderBy, ISpecification<TEntity> specification)
        {
            if (orderBy == null || orderBy.Length == 0)
            {
                throw new Exception(Messages.OrderByCantBeNull);
            }
            return OrderByGenerator.Apply<TEntity>(GetSet()
                        .Where(specification != null ? specification.SatisfiedBy() : x => true), orderBy)
                        .Skip(SkipTo(pageIndex, pageSize))
                        .Take(pageSize);
        }

        /// <summary>
        /// There is no paging here, so orderBy goes to OrderByGenerator without the null or empty
        /// check.
        /// </summary>
        public IQueryable<TEntity> Query(IOrderByExpression<TEntity>[] orderBy)
        {
            return OrderByGenerator.Apply<TEntity>(GetSet(), orderBy);
        }

        public IQueryable<TEntity> Query(IOrderByExpression<TEntity>[] orderBy, ISpecification<TEntity> specification)
        {
            return OrderByGenerator.Apply<TEntity>(GetSet()
                .Where(specification != null ? specification.SatisfiedBy() : x => true), orderBy);
        }

        public IQueryable<TEntity> Query(IOrderByExpression<TEntity>[] orderBy, Expression<Func<TEntity, bool>> selector)
        {
            return OrderByGenerator.Apply<TEntity>(GetSet()
                .Where(selector != null ? selector : x => true), orderBy);
        }        

        public IQueryable<TEntity> Query(Expression<Func<TEntity, bool>> selector)
        {
            return GetSet().Where(selector != null ? selector : x => true);
        }

        /// <summary>
        /// Same paging rules as the specification overload, applied over the whole set.
        /// </summary>
        public IQueryable<TEntity> Query(int pageIndex, int pageSize, IOrderByExpression<TEntity>[] orderBy)
        {
            if (orderBy == null || orderBy.Length == 0)
            {
                throw new Exception(Messages.OrderByCantBeNull);
            }
            return OrderByGenerator.Apply<TEntity>(GetSet(), orderBy).Skip(SkipTo(pageIndex, pageSize)).Take(pageSize);
        }

        /// <summary>
        /// Same as the specification overload, with an expression as the filter.
        /// </summary>
        public IQueryable<TEntity> Query(int pageIndex, int pageSize, IOrderByExpression<TEntity>[] orderBy, Expression<Func<TEntity, bool>> selector)
        {
            if (orderBy == null || orderBy.Length == 0)
            {
                throw new Exception(Messages.OrderByCantBeNull);
            }
            return OrderByGenerator.Apply<TEntity>(GetSet()
                   .Where(selector != null ? selector : x => true), orderBy)
                   .Skip(SkipTo(pageIndex, pageSize))
                   .Take(pageSize);
        }


        /// <summary>
        /// Copies the property values of current onto the tracked persisted entity. A later save
        /// then updates only the values that differ.
        /// </summary>
        public virtual void Merge(TEntity persisted, TEntity current)
        {
            context.SetCurrentValues(persisted, current);
        }

        /// <summary>
        /// Requested from the context on every call, so each query is built on the context's own
        /// set.
        /// </summary>
        public System.Data.Entity.IDbSet<TEntity> GetSet()
        {
            return context.CreateSet<TEntity>();
        }        

        /// <summary>
        /// Number of rows before the requested page. Example: pageIndex 3 with pageSize 20 gives 20
        /// × 2 = 40, so Take returns rows 41 to 60. pageIndex 1 skips none.
        /// </summary>
        private static int SkipTo(int pageIndex, int pageSize)
        {
            return pageSize * (pageIndex - 1);
        }
    }
}
