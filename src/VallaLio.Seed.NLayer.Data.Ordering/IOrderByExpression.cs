using System.Linq;

namespace VallaLio.Seed.NLayer.Data.Ordering
{
    /// <summary>
    /// One ordering key. ApplyOrderBy orders by it first, ApplyThenBy after an earlier key.
    /// </summary>
    public interface IOrderByExpression<TEntity>
    {
        IOrderedQueryable<TEntity> ApplyOrderBy(IQueryable<TEntity> query);

        IOrderedQueryable<TEntity> ApplyThenBy(IOrderedQueryable<TEntity> query);
    }
}
