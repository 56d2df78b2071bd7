/*
 * Rewrites an expression tree by passing each node of type T to the supplied function and using
 * its result in that node's place; the static Visit helpers build a one-off visitor and run it.
 */
using System;
using System.Linq.Expressions;

namespace Obrabex.Sdx.Server.Utilities
{
    public class ExpressionVisitor<T> : ExpressionVisitor where T : Expression
    {
        private readonly Func<T, Expression> visitor;

        public ExpressionVisitor(Func<T, Expression> visitor)
        {
            this.visitor = visitor;
        }

        public static Expression Visit(Expression exp, Func<T, Expression> visitor)
        {
            return new ExpressionVisitor<T>(visitor).Visit(exp);
        }

        public static Expression<TDelegate> Visit<TDelegate>(Expression<TDelegate> exp, Func<T, Expression> visitor)
        {
            ExpressionVisitor<T> v = new ExpressionVisitor<T>(visitor);
            return (Expression<TDelegate>)v.Visit(exp);
        }

        public override Expression Visit(Expression exp)
        {
            if (exp is T && visitor != null)
            {
                exp = visitor((T)exp);
            }

            // The base walk then visits the replacement's children through this override, so
            // nested T nodes are rewritten too.
            return base.Visit(exp);
        }
    }
}
