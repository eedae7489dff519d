/*
 * Guard helpers that throw ArgumentNullException or ArgumentException, called as extensions on the
 * checked value. CallerArgumentExpression fills in the name from the call site, so
 * x.RequireNonNull() reports "x". RequireNonNullMember instead takes a lambda that picks a field
 * or property, reads that member by reflection, and names it by the last dotted segment of the
 * expression text.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using CallaRo.Core.Properties;

namespace CallaRo.Core.Extensions
{
	internal static class ObjectAssertions
	{
		/// <summary>
		/// NoEnumeration tells JetBrains analyzers that this check does not enumerate the value, so
		/// it raises no multiple-enumeration warnings.
		/// </summary>
		internal static void RequireNonNull<TValue>([NoEnumeration] this TValue value, [CallerArgumentExpression("value")] string argumentName = null)
			where TValue : class
		{
			if (value is null)
				throw new ArgumentNullException(argumentName);
		}


		internal static void RequireNonNullOrEmpty(this string @string, [CallerArgumentExpression("string")] string argumentName = null)
		{
			// Strings of only whitespace pass; only null and "" throw.
			if (string.IsNullOrEmpty(@string))
				throw new ArgumentException(Resources.StringNullOrEmptyException, argumentName);
		}

		internal static void RequireNonNullMember<TSource, TMember>(this TSource src, Expression<Func<TSource, TMember>> expression)
			where TMember : class
		{
			// GetValue throws ArgumentException if the lambda body is not a member access, for
			// example x => x.Get().
			if (src.GetValue(expression) == null)
				throw new ArgumentNullException(GetMemberName(expression));
		}

		/// <summary>
		/// Zero is accepted; only values below zero throw.
		/// </summary>
		internal static void RequireNonNegativeNumber(this int number, [CallerArgumentExpression("number")] string argumentName = null)
		{
			if (number < 0)
				throw new ArgumentException(Resources.NegativeNumberException, argumentName);
		}

		/// <summary>
		///     https://www.extensionmethod.net/csharp/expression-funct-t/getvalue
		/// </summary>
		private static TMember GetValue<TSource, TMember>(this TSource src, Expression<Func<TSource, TMember>> expression)
		{
			// A body such as s => s.Name is a MemberExpression, while a method call is not.
			var me = expression.Body as MemberExpression;

			if (me is null)
			{
				throw new ArgumentException(
					$"Expression cannot lead to method. Only fields and properties are supported. Problematic property: {expression}");
			}

			var property = me.Member as PropertyInfo;
			var field = me.Member as FieldInfo;

			TMember ret = default;

			if (property != null)
				ret = (TMember)property.GetValue(src);
			else if (field != null)
				ret = (TMember)field.GetValue(src);

			return ret;
		}

		/// <summary>
		///     https://www.extensionmethod.net/csharp/expression-funct-t/getmembername
		/// </summary>
		private static string GetMemberName<TMember, TSource>(Expression<Func<TSource, TMember>> expression)
			=> expression.Body.ToString().Split('.').Last();
	}
}
