/*
 * Declares what callers can do with one entity set. Results come back as entities, counts and
 * aggregates, or as IQueryable so callers can keep composing the query. The tests show that, for
 * the Entity Framework view, changes reach the database only when the owning context's
 * ApplyChanges runs. They also show that null items and missing ids pass without error.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;

namespace VallaLio.Seed.NLayer.Data
{
    /// <summary>
    /// A view over one entity set: adding, getting, changing, removing, finding, ordering, paging
    /// and aggregates.
    /// </summary>
    public interface IDataView<TEntity, TKey>
        where TEntity : Entity<TKey>
    {
        void Add(TEntity item);

        void Remove(TEntity item);

        /// <summary>
        /// Removes by key. For the Entity Framework view, a key with no row, such as 0, passes
        /// without error.
        /// </summary>
        void Remove(TKey itemId);

        TEntity Reload(TEntity entity);

        /// <summary>
        /// Replaces the caller's reference with a freshly loaded object, or with null when the row
        /// is gone, and returns that same value.
        /// </summary>
        TEntity FullReload(ref TEntity value);

        void TrackEntity(TEntity item);

        /// <summary>
        /// Detaches the item. Removing it afterwards still deletes its row.
        /// </summary>
        void NoTrackEntity(TEntity item);

        void Modify(TEntity item);

        /// <summary>
        /// Copies the values of current onto the tracked persisted entity, so the next save writes
        /// them.
        /// </summary>
        void Merge(TEntity persisted, TEntity current);

        TEntity Get(TKey id);

        TEntity GetFirst(Expression<Func<TEntity, bool>> selector);

        TEntity GetFirst(ISpecification<TEntity> specification);

        IQueryable<TEntity> GetAll();

        int Count();

        int Count(ISpecification<TEntity> specification);

        int Count(Expression<Func<TEntity, bool>> selector);

        bool Exists(Expression<Func<TEntity, bool>> selector);

        bool Exists(ISpecification<TEntity> specification);

        /// <summary>
        /// Computed by the database. On an empty set the int sum is 0.
        /// </summary>
        int Sum(Expression<Func<TEntity, int>> selector);

        decimal Sum(Expression<Func<TEntity, decimal>> selector);

        double Sum(Expression<Func<TEntity, double>> selector);

        long Sum(Expression<Func<TEntity, long>> selector);

        float Sum(Expression<Func<TEntity, float>> selector);

        TResult Min<TResult>(Expression<Func<TEntity, TResult>> selector);

        TResult Max<TResult>(Expression<Func<TEntity, TResult>> selector);

        double Average(Expression<Func<TEntity, int>> selector);

        decimal Average(Expression<Func<TEntity, decimal>> selector);

        double Average(Expression<Func<TEntity, double>> selector);

        double Average(Expression<Func<TEntity, long>> selector);

        float Average(Expression<Func<TEntity, float>> selector);

        IQueryable<TEntity> Query(ISpecification<TEntity> specification);

        IQueryable<TEntity> Query(Expression<Func<TEntity, bool>> selector);

        IQueryable<TEntity> Query(IOrderByExpression<TEntity>[] orderBy);

        IQueryable<TEntity> Query(IOrderByExpression<TEntity>[] orderBy, ISpecification<TEntity> specification);

        IQueryable<TEntity> Query(IOrderByExpression<TEntity>[] orderBy, Expression<Func<TEntity, bool>> selector);

        /// <summary>
        /// pageIndex starts at 1, so page 2 of size 2 holds the third and fourth rows. Paged
        /// overloads need a non-empty orderBy; otherwise they throw an Exception with
        /// Messages.OrderByCantBeNull.
        /// </summary>
        IQueryable<TEntity> Query(int pageIndex, int pageSize, IOrderByExpression<TEntity>[] orderBy);

        IQueryable<TEntity> Query(int pageIndex, int pageSize, IOrderByExpression<TEntity>[] orderBy, ISpecification<TEntity> specification);

        IQueryable<TEntity> Query(int pageIndex, int pageSize, IOrderByExpression<TEntity>[] orderBy, Expression<Func<TEntity, bool>> selector);
    }
}
