using System;
using System.Linq.Expressions;

namespace VallaLio.Seed.Helper
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// The name of the member that the expression reads, also when a value type is boxed to object.
        /// </summary>
        public static string Name<TModel>(this Expression<Func<TModel, object>> expression)
        {
            var body = expression.Body;
            var unary = body as UnaryExpression;
            if (unary != null)
            {
                body = unary.Operand;
            }
            return ((MemberExpression)body).Member.Name;
        }
    }
}
