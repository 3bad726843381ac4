/*
 * Holds one key selector and a direction and applies them to a LINQ query. It acts either as the
 * primary ordering or, through ThenBy, as a tie-breaker after earlier keys, so an array of them
 * orders by several keys in turn.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace VallaLio.Seed.NLayer.Data.Ordering
{
    public class OrderByExpression<TEntity, TKey> : IOrderByExpression<TEntity>
    {
        private readonly Expression<Func<TEntity, TKey>> keySelector;
        private readonly bool descending;

        public OrderByExpression(Expression<Func<TEntity, TKey>> keySelector, bool descending = false)
        {
            this.keySelector = keySelector;
            this.descending = descending;
        }

        public IOrderedQueryable<TEntity> ApplyOrderBy(IQueryable<TEntity> query)
        {
            return descending ? query.OrderByDescending(keySelector) : query.OrderBy(keySelector);
        }

        public IOrderedQueryable<TEntity> ApplyThenBy(IOrderedQueryable<TEntity> query)
        {
            return descending ? query.ThenByDescending(keySelector) : query.ThenBy(keySelector);
        }
    }
}
