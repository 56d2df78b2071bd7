/*
 * Extension overloads that pass an expression tree, a typed lambda or a query's expression to
 * ExpressionVisitor<T>.Visit along with a visitor function, then return the result in the caller's
 * static type. The queryable form builds a new query from the same provider over the returned
 * expression.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Obrabex.Sdx.Server.Utilities
{
    public static class ExpressionExtensions
    {
        public static Expression Visit<T>(this Expression exp, Func<T, Expression> visitor) where T : Expression
        {
            return ExpressionVisitor<T>.Visit(exp, visitor);
        }

        public static TExp Visit<T, TExp>(this TExp exp, Func<T, Expression> visitor) where T : Expression where TExp : Expression
        {
            // The cast throws InvalidCastException if the visit returns a node that is not a TExp.
            return (TExp)ExpressionVisitor<T>.Visit(exp, visitor);
        }

        public static Expression<TDelegate> Visit<T, TDelegate>(this Expression<TDelegate> exp, Func<T, Expression> visitor) where T : Expression
        {
            return ExpressionVisitor<T>.Visit((Expression<TDelegate>)exp, visitor);
        }

        public static IQueryable<TSource> Visit<T, TSource>(this IQueryable<TSource> source, Func<T, Expression> visitor) where T : Expression
        {
            return source.Provider.CreateQuery<TSource>(ExpressionVisitor<T>.Visit(source.Expression, visitor));
        }
    }
}
