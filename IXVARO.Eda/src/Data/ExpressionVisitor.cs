/*
 * Rewrites expression trees by handing every node of type T to a callback before the standard
 * ExpressionVisitor descends into it. The static helpers and extension methods each wrap the
 * callback in a new visitor and differ only in the type they cast the result back to. The
 * IQueryable overload rewrites the query's expression and asks the same provider to build a new
 * query from it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace IXVARO.Eda.Data
{
	internal class ExpressionVisitor<T> : ExpressionVisitor
		where T : Expression
	{
		private Func<T, Expression> visitor;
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
			// Throws InvalidCastException if the callback replaces the root lambda with a
			// non-lambda.
			return (Expression<TDelegate>)new ExpressionVisitor<T>(visitor).Visit(exp);
		}

		public override Expression Visit(Expression exp)
		{
			// Descent continues into the replacement's children; a null callback leaves the tree
			// unchanged.
			if (exp is T && visitor != null)
				exp = visitor((T)exp);

			return base.Visit(exp);
		}
	}

	internal static class ExpressionExtensions
	{
		public static Expression Visit<T>(this Expression exp, Func<T, Expression> visitor) where T : Expression
		{
			return ExpressionVisitor<T>.Visit(exp, visitor);
		}
		public static TExp Visit<T, TExp>(this TExp exp, Func<T, Expression> visitor) where T : Expression where TExp : Expression
		{
			return (TExp)ExpressionVisitor<T>.Visit(exp, visitor);
		}
		public static Expression<TDelegate> Visit<T, TDelegate>(this Expression<TDelegate> exp, Func<T, Expression> visitor) where T : Expression
		{
			return ExpressionVisitor<T>.Visit(exp, visitor);
		}
		public static IQueryable<TSource> Visit<T, TSource>(this IQueryable<TSource> source, Func<T, Expression> visitor) where T : Expression
        {
	        return source.Provider.CreateQuery<TSource>(ExpressionVisitor<T>.Visit(source.Expression, visitor));
        }
	}
}
