using System.Linq;

namespace VallaLio.Seed.NLayer.Data.Ordering
{
    public static class OrderByGenerator
    {
        /// <summary>
        /// Orders by the keys in array order. A null or empty array gives the query back unordered.
        /// </summary>
        public static IQueryable<TEntity> Apply<TEntity>(IQueryable<TEntity> query, IOrderByExpression<TEntity>[] orderBy)
        {
            if (orderBy == null || orderBy.Length == 0)
            {
                return query;
            }
            var ordered = orderBy[0].ApplyOrderBy(query);
            foreach (var expression in orderBy.Skip(1))
            {
                ordered = expression.ApplyThenBy(ordered);
            }
            return ordered;
        }
    }
}
