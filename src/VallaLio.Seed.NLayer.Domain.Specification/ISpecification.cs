/*
 * A condition as an expression tree, which query providers can translate to SQL.
 */
using System;
using System.Linq.Expressions;

namespace VallaLio.Seed.NLayer.Domain.Specification
{
    public interface ISpecification<TEntity>
    {
        Expression<Func<TEntity, bool>> SatisfiedBy();
    }
}
