/*
 * Guard helpers, mostly extension methods, that throw ArgumentException-family errors when an
 * argument, a member picked by a lambda, a string, a file-system node or a set of nodes breaks a
 * precondition. Member checks resolve the lambda through GetValue, which reads the field or
 * property by reflection. They use GetMemberName to supply the member's name as the exception's
 * parameter name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Helpers;
using Relativity.TransferApi.Core.Properties;

namespace Relativity.TransferApi.Core
{
	internal static class Assertions
	{
		internal static void RequireNonNull<TValue>(this TValue value, string argumentName) where TValue : class
		{
			if (value == null)
			{
				throw new ArgumentNullException(argumentName);
			}
		}

		public static void RequireNonNullMember<TSource, TMember>(this TSource src, Expression<Func<TSource, TMember>> expression) where TMember : class
		{
			TMember value = src.GetValue(expression);

			if (value == null)
			{
				throw new ArgumentNullException(GetMemberName(expression));
			}
		}

		/// <summary>
		/// A null member value is skipped rather than reported; for value types it is never null,
		/// so the range check always runs.
		/// </summary>
		internal static void RequireValueBetween<TSource, TMember>(this TSource src, Expression<Func<TSource, TMember>> expression, TMember minInclusive, TMember maxInclusive) where TMember : IComparable
		{
			TMember value = src.GetValue(expression);

			if (value != null)
			{
				RequireValueBetween(GetMemberName(expression), value, minInclusive, maxInclusive);
			}
		}

		/// <summary>
		/// Only length zero is rejected; a whitespace-only string passes.
		/// </summary>
		internal static void RequireNotEmpty(this string @string)
		{
			if (@string.Length == 0)
			{
				throw new ArgumentException(Resources.StringIsEmptyException);
			}
		}

		internal static void RequireDirectory(this IDirectory node, string argumentName)
		{
			// The path is converted to its long form first; any node whose attributes lack the
			// directory flag is rejected.
			var fileInfo = new System.IO.FileInfo(LongPathHelper.ToLongPath(node.AbsolutePath));
			if (fileInfo.Attributes.IsDirectory())
			{
				return;
			}

			throw new ArgumentException(Resources.FailedToEnumerateSourceDirectoryException, argumentName);
		}

		internal static void RequireFile(this IFile node, string argumentName)
		{
			// File.Exists returns false for directories, so a directory node fails this check.
			if (System.IO.File.Exists(LongPathHelper.ToLongPath(node.AbsolutePath)))
			{
				return;
			}

			throw new ArgumentException(Resources.FailedToEnumerateSourceDirectoryException, argumentName);
		}

		internal static void RequireAllFromSameParent(this IEnumerable<INode> nodes)
		{
			// A null or empty sequence throws EmptyEnumerable; otherwise the Parent of every node
			// is compared with the first node's Parent through Equals.
			var firstNode = nodes?.FirstOrDefault();
			if (firstNode != null)
			{
				var firstParent = firstNode.Parent;
				if (nodes.Any(f => !f.Parent.Equals(firstParent)))
				{
					throw new ArgumentException(Resources.MultipleNodesUnderDifferentParentNode);
				}
			}
			else
			{
				throw new ArgumentException(Resources.EmptyEnumerable);
			}
		}

		private static TMember GetValue<TSource, TMember>(this TSource src, Expression<Func<TSource, TMember>> expression)
		{
			// Only a plain member access such as x => x.MaxHttpConnections is accepted; a body
			// that calls a method is not a MemberExpression and throws here.
			if (!(expression.Body is MemberExpression memberSelectorExpression))
			{
				throw new ArgumentException($"Expression cannot lead to method. Only fields and properties are supported. Problematic property: {expression}");
			}

			var property = memberSelectorExpression.Member as PropertyInfo;
			var field = memberSelectorExpression.Member as FieldInfo;

            TMember result = default(TMember);
            if (property != null)
            {
                result = (TMember)property.GetValue(src);
            }
            else if (field != null)
            {
                result = (TMember)field.GetValue(src);
            }

            // If the member is neither a property nor a field, default(TMember) is returned.
            return result;
		}

		private static string GetMemberName<TMember, TSource>(Expression<Func<TSource, TMember>> expression)
		{
		    // Takes the text after the last dot of the body: x => x.OverwritePolicy prints as
		    // "x.OverwritePolicy" and yields "OverwritePolicy", while a nested x.A.B yields "B".
		    return expression.Body.ToString().Split('.').Last();
		}

		private static void RequireValueBetween<T>(string memberName, T actual, T minInclusive, T maxInclusive) where T : IComparable
		{
			// Both bounds are inclusive: with min 1 and max 4, the values 1 through 4 pass, and 0
			// or 5 throws ArgumentOutOfRangeException.
			if (actual.CompareTo(minInclusive) < 0 || actual.CompareTo(maxInclusive) > 0)
			{
				throw new ArgumentOutOfRangeException(memberName, actual, string.Format(Resources.RequireValueBetweenError, memberName, minInclusive, maxInclusive));
			}
		}
	}
}
